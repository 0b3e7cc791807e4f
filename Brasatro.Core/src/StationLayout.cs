namespace Brasatro.Core;

/// <summary>
/// Where moved machines stand, as saved in <see cref="BakeryProgress.movedStations"/>: one entry per
/// machine, "name;x;y;z;yaw" with invariant-culture numbers.
/// </summary>
public static class StationLayout
{
    /// <summary>
    /// Keeps the entries that parse, the first one per machine; empty or broken entries are dropped.
    /// A null list gives an empty one.
    /// </summary>
    public static System.Collections.Generic.List<string> Clean(System.Collections.Generic.List<string> moved)
    {
        var sane = new System.Collections.Generic.List<string>();
        var names = new System.Collections.Generic.HashSet<string>();
        foreach (var e in moved ?? new System.Collections.Generic.List<string>())
            if (TryParse(e, out var name, out _, out _, out _, out _) && names.Add(name)) sane.Add(e);
        return sane;
    }

    /// <summary>Where the named machine was last put down; false when it has not been moved.</summary>
    public static bool TryGet(System.Collections.Generic.List<string> moved, string name, out float x, out float y, out float z, out float yaw)
    {
        x = y = z = yaw = 0f;
        foreach (var e in moved ?? new System.Collections.Generic.List<string>())
            if (TryParse(e, out var n, out x, out y, out z, out yaw) && n == name) return true;
        x = y = z = yaw = 0f;
        return false;
    }

    /// <summary>Records where the named machine now stands, in place of its earlier entry.</summary>
    public static void Put(System.Collections.Generic.List<string> moved, string name, float x, float y, float z, float yaw)
    {
        moved.RemoveAll(e => TryParse(e, out var n, out _, out _, out _, out _) && n == name);
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        moved.Add(string.Join(";", name, x.ToString("R", inv), y.ToString("R", inv), z.ToString("R", inv), yaw.ToString("R", inv)));
    }

    private static bool TryParse(string entry, out string name, out float x, out float y, out float z, out float yaw)
    {
        name = null; x = y = z = yaw = 0f;
        var parts = entry?.Split(';');
        if (parts == null || parts.Length != 5 || string.IsNullOrWhiteSpace(parts[0])) return false;
        name = parts[0];
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        const System.Globalization.NumberStyles f = System.Globalization.NumberStyles.Float;
        return float.TryParse(parts[1], f, inv, out x) && float.IsFinite(x)
            && float.TryParse(parts[2], f, inv, out y) && float.IsFinite(y)
            && float.TryParse(parts[3], f, inv, out z) && float.IsFinite(z)
            && float.TryParse(parts[4], f, inv, out yaw) && float.IsFinite(yaw);
    }
}
