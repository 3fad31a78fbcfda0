using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;

public sealed class VersionComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        int xValue = int.Parse(ExtractDigits(x));
        int yValue = int.Parse(ExtractDigits(y));

        int output = xValue.CompareTo(yValue);

        return output;
    }

    /// <summary>
    /// Letters and underscores are dropped and the rest is compared as one int, so "v1_2" counts as
    /// 12.
    /// </summary>
    public static string ExtractDigits(string input)
    {
        string output = string.Join(null, Regex.Split(input, "[A-Za-z_]+"));
        return output;
    }
}
