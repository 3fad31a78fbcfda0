/*
 * Tests that VersionComparer orders names by their numbers in turn and throws FormatException for
 * a name without digits.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class VersionComparerTests
{
    [Fact]
    public void SortsVersionNamesByEachNumberInTurn()
    {
        List<string> names = new List<string> { "v2_0", "v1_10", "v10", "v9" };

        names.Sort(new VersionComparer());

        // v9 before v10 shows numeric, not text, order.
        Assert.Equal(new[] { "v1_10", "v2_0", "v9", "v10" }, names);
    }

    [Fact]
    public void NameWithoutDigitThrows()
    {
        Assert.Throws<FormatException>(() => new VersionComparer().Compare("beta", "v9"));
    }
}
