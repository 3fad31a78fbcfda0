using System;
using System.Collections.Generic;
using Xunit;

public class VersionComparerTests
{
    [Fact]
    public void SortsVersionNamesByTheirDigits()
    {
        List<string> names = new List<string> { "v1_2", "v10", "v9" };

        names.Sort(new VersionComparer());

        Assert.Equal(new[] { "v9", "v10", "v1_2" }, names);
    }

    [Fact]
    public void NameWithoutDigitThrows()
    {
        Assert.Throws<FormatException>(() => new VersionComparer().Compare("beta", "v9"));
    }
}
