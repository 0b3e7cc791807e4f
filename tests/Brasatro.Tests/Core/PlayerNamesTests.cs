/*
 * Fixes how a typed player name is cleaned and judged: whitespace collapsed and trimmed, angle
 * brackets and control characters removed, the length cut at 16, and a valid name already clean
 * and two to sixteen long.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class PlayerNamesTests
{
    /// <summary>
    /// The emoji takes two UTF-16 units and would end at 17, so it is dropped whole.
    /// </summary>
    [Theory]
    [InlineData(null, "")]
    [InlineData("  Ion \t\n  Pop  ", "Ion Pop")]
    [InlineData("<b>Ana</b>", "bAna/b")]
    [InlineData("Ra\u0007du", "Radu")]
    [InlineData("Abcdefghijklmnopqrstu", "Abcdefghijklmnop")]
    [InlineData("Abcdefghijklmno pqr", "Abcdefghijklmno")]   // the cut leaves a trailing space
    [InlineData("Abcdefghijklmno\U0001F35E", "Abcdefghijklmno")]   // no half emoji
    public void Clean_strips_collapses_and_cuts(string raw, string expected)
    {
        Assert.Equal(expected, PlayerNames.Clean(raw));
    }

    [Theory]
    [InlineData("Ion", true)]
    [InlineData("I", false)]
    [InlineData(" Ion", false)]
    [InlineData("Abcdefghijklmnopq", false)]
    [InlineData(null, false)]
    public void IsValid_needs_a_clean_name_of_at_least_two(string name, bool valid)
    {
        Assert.Equal(valid, PlayerNames.IsValid(name));
    }
}
