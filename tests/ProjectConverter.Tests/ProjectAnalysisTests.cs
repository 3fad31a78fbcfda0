/*
 * Tests ProjectAnalysis.ParseNumber: "9.0" gives 9 and "12" gives 12, while text without a number
 * throws FormatException.
 */
using System;
using Xunit;

public class ProjectAnalysisTests
{
    [Fact]
    public void ParseNumberReadsTheVersionNumber()
    {
        Assert.Equal(9, ProjectAnalysis.ParseNumber("9.0"));
        Assert.Equal(12, ProjectAnalysis.ParseNumber("12"));
    }

    [Fact]
    public void ParseNumberRejectsText()
    {
        Assert.Throws<FormatException>(() => ProjectAnalysis.ParseNumber("ARepository"));
    }
}
