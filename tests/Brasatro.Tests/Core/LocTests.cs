/*
 * Checks the localisation lookup: English returns a key minus its context prefix, Romanian reads
 * its table and falls back to that English text, and the change event fires only on a real switch.
 * The current language is shared static state, so each test starts and ends in English inside a
 * collection that runs one test at a time.
 */
using System;
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

[CollectionDefinition("Core", DisableParallelization = true)]
public class CoreCollection { }

[Collection("Core")]
public class LocTests : IDisposable
{
    public LocTests() => Loc.Set(Language.English);

    public void Dispose() => Loc.Set(Language.English);

    /// <summary>
    /// Only the text up to the first bar is dropped, so 'a|b|c' keeps 'b|c'; empty and null come
    /// back unchanged.
    /// </summary>
    [Theory]
    [InlineData("Settings", "Settings")]
    [InlineData("belt|Normal", "Normal")]
    [InlineData("a|b|c", "b|c")]
    [InlineData("", "")]
    [InlineData(null, null)]
    public void English_shows_the_key_without_its_context_prefix(string key, string expected)
    {
        Assert.Equal(expected, Loc.T(key));
    }

    [Fact]
    public void Romanian_uses_the_table_and_falls_back_to_english()
    {
        Loc.Set(Language.Romanian);
        Assert.Equal("Setări", Loc.T("Settings"));
        Assert.Equal("Nume: Ion", Loc.F("Name: {0}", "Ion"));
        Assert.Equal("Not in the table", Loc.T("test|Not in the table"));
    }

    [Fact]
    public void Changed_fires_only_on_a_real_switch()
    {
        int fired = 0;
        Action count = () => fired++;
        Loc.Changed += count;
        try
        {
            // English is already current from the constructor, so this call must not fire; of the
            // four calls only the two real switches count.
            Loc.Set(Language.English);
            Loc.Set(Language.Romanian);
            Loc.Set(Language.Romanian);
            Loc.Set(Language.English);
        }
        finally { Loc.Changed -= count; }
        Assert.Equal(2, fired);
        Assert.Equal(Language.English, Loc.Current);
    }
}
