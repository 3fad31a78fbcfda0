using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;

public sealed class VersionComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        int[] xValue = Array.ConvertAll(ExtractDigits(x).Split('.'), int.Parse);
        int[] yValue = Array.ConvertAll(ExtractDigits(y).Split('.'), int.Parse);

        // The numbers are compared in turn, and a missing one counts as 0.
        int output = 0;
        for (int i = 0; output == 0 && i < Math.Max(xValue.Length, yValue.Length); i++)
        {
            output = (i < xValue.Length ? xValue[i] : 0).CompareTo(i < yValue.Length ? yValue[i] : 0);
        }

        return output;
    }

    /// <summary>
    /// Letters and underscores are dropped and the numbers between them are kept apart by dots, so
    /// "v1_2" gives "1.2".
    /// </summary>
    public static string ExtractDigits(string input)
    {
        string output = string.Join(".", Regex.Split(input, "[A-Za-z_]+").Where(part => part.Length > 0));
        return output;
    }
}
