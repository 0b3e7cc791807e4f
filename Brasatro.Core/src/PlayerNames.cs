namespace Brasatro.Core;

/// <summary>Player names: cleaning up typed ones and rolling random ones.</summary>
public static class PlayerNames
{
    public const int MinLength = 2;
    public const int MaxLength = 16;

    /// <summary>
    /// Drops angle brackets and control characters, collapses whitespace to single spaces, trims, and
    /// cuts to <see cref="MaxLength"/> without splitting a surrogate pair.
    /// </summary>
    public static string Clean(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "";
        var sb = new System.Text.StringBuilder(raw.Length);
        foreach (var c in raw)
        {
            if (c == '<' || c == '>') continue;
            if (char.IsWhiteSpace(c))
            {
                // A run of whitespace becomes one space, and leading whitespace is dropped because
                // sb is empty then.
                if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
            }
            else if (!char.IsControl(c)) sb.Append(c);
        }
        var name = sb.ToString().Trim();
        if (name.Length > MaxLength)
        {
            var cut = MaxLength;
            // Cutting at 16 would leave half a surrogate pair, so the cut moves back one and the
            // name can end at 15.
            if (char.IsHighSurrogate(name[cut - 1])) cut--;
            // TrimEnd removes a space that the cut leaves at the end.
            name = name.Substring(0, cut).TrimEnd();
        }
        return name;
    }

    /// <summary>A name that is already clean and long enough.</summary>
    public static bool IsValid(string name) => name != null && Clean(name) == name && name.Length >= MinLength;

    /// <summary>A random name, either "BakerNN" or a two-part name.</summary>
    public static string Random(System.Random rng)
    {
        // A quarter of the time the name is Baker10 to Baker999, since the upper bound is
        // exclusive.
        if (rng.Next(4) == 0) return "Baker" + rng.Next(10, 1000);
        return First[rng.Next(First.Length)] + " " + Second[rng.Next(Second.Length)];
    }

    static readonly string[] First  = { "Crusty", "Doughy", "Floury", "Toasty", "Yeasty", "Crispy", "Fluffy", "Burnt", "Sleepy" };
    static readonly string[] Second = { "Bob", "Baker", "Bun", "Bagel", "Muffin", "Pretzel", "Loaf", "Crumb", "Biscuit", "Roll" };

    /// <summary>The name used when the client didn't send one.</summary>
    public static string Fallback(ulong clientId) => "Baker" + (clientId + 1);
}
