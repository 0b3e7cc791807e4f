namespace Brasatro.Core;

/// <summary>
/// Addresses for "play on this computer" and for a LAN game: what the join screen accepts, and which
/// of this machine's addresses to announce.
/// </summary>
public static class LocalAddress
{
    public const ushort DefaultPort = 7777;
    public const string ThisPc      = "127.0.0.1";

    /// <summary>
    /// Takes what the join screen shows. An empty line or "localhost" means this machine. Otherwise the
    /// text must be an IPv4 address or "localhost", optionally followed by ":port". Anything that is not
    /// spelled properly is refused rather than guessed.
    /// </summary>
    public static bool TryParse(string text, out string ip, out ushort port)
    {
        // The defaults stand until the end, so an empty or "localhost" line and every refusal all
        // leave this machine on the default port.
        ip   = ThisPc;
        port = DefaultPort;
        text = text?.Trim() ?? "";
        if (text.Length == 0 || text == "localhost") return true;

        var host = text;
        var colon = text.IndexOf(':');
        if (colon >= 0)
        {
            host = text[..colon];
            if (!int.TryParse(text[(colon + 1)..], out var number) || number is < 1 or > 65535) return false;
            port = (ushort)number;
        }
        // A host-only "localhost" reaches here when a port was given, as in "localhost:9000".
        if (host != "localhost" && !IsIpv4(host)) return false;
        ip = host == "localhost" ? ThisPc : host;
        return true;
    }

    static bool IsIpv4(string s)
    {
        var octets = s.Split('.');
        if (octets.Length != 4) return false;
        foreach (var o in octets)
        {
            // Each octet is one to three digits in 0–255, so "1.2.3" and "1..2.3" are refused. The
            // length cap keeps "0001" out.
            if (o.Length == 0 || o.Length > 3 || !int.TryParse(o, out var n) || n is < 0 or > 255) return false;
        }
        return true;
    }

    /// <summary>
    /// The address to announce for a LAN game. It prefers 192.168.x.x, then 10.x.x.x, then
    /// 172.16–31.x.x, and falls back to this machine when none of the candidates is private.
    /// </summary>
    public static string PickLanIp(System.Collections.Generic.IEnumerable<string> candidates)
    {
        string best = null;
        var bestRank = 0;
        foreach (var address in candidates)
        {
            // Ranks 3, 2 and 1 are the private ranges in order of preference; a public address
            // ranks 0 and is never picked.
            var rank = address.StartsWith("192.168.") ? 3
                     : address.StartsWith("10.")      ? 2
                     : IsPrivate172(address)          ? 1
                     : 0;
            // Strictly greater, so among equal ranks the first candidate wins.
            if (rank > bestRank) { best = address; bestRank = rank; }
        }
        return best ?? ThisPc;
    }

    static bool IsPrivate172(string ip)
    {
        var octets = ip.Split('.');
        // Only the second octet is checked, so 172.16.x.x through 172.31.x.x pass and 172.32.x.x
        // does not.
        return octets.Length == 4 && octets[0] == "172" && int.TryParse(octets[1], out var second) && second is >= 16 and <= 31;
    }

    /// <summary>How the address is shown back: the port only when it is not the default one.</summary>
    public static string Describe(string ip, ushort port) => port == DefaultPort ? "IP: " + ip : "IP: " + ip + ":" + port;
}
