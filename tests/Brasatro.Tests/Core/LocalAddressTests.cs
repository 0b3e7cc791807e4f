/*
 * Pins down how a typed address is read: empty, blank and localhost mean this machine, an IPv4
 * address may carry a port, and anything else fails. It also fixes which private address is
 * offered and when the port is shown.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class LocalAddressTests
{
    [Theory]
    [InlineData(null, "127.0.0.1", 7777)]
    [InlineData("  ", "127.0.0.1", 7777)]
    [InlineData("localhost", "127.0.0.1", 7777)]
    [InlineData("localhost:9000", "127.0.0.1", 9000)]
    [InlineData(" 192.168.1.5 ", "192.168.1.5", 7777)]
    [InlineData("10.0.0.255:65535", "10.0.0.255", 65535)]
    public void Accepts_this_machine_and_ipv4_with_an_optional_port(string text, string ip, int port)
    {
        Assert.True(LocalAddress.TryParse(text, out var gotIp, out var gotPort));
        Assert.Equal(ip, gotIp);
        Assert.Equal(port, gotPort);
    }

    /// <summary>
    /// A failed parse leaves both outputs at their defaults; leading zeros are refused even when
    /// the value would fit, and so are ports 0 and 65536.
    /// </summary>
    [Theory]
    [InlineData("1..2.3")]
    [InlineData("256.1.1.1")]
    [InlineData("0001.1.1.1")]
    [InlineData("bakery.lan")]
    [InlineData("1.2.3.4:0")]
    [InlineData("1.2.3.4:65536")]
    [InlineData("1.2.3.4:80:90")]
    public void Refuses_anything_misspelt_and_keeps_the_defaults(string text)
    {
        Assert.False(LocalAddress.TryParse(text, out var ip, out var port));
        Assert.Equal(LocalAddress.ThisPc, ip);
        Assert.Equal(LocalAddress.DefaultPort, port);
    }

    /// <summary>
    /// Preference shown by the rows: 192.168 before 10 before 172.16 to 172.31, whatever the list
    /// order; 172.15 and 172.32 fall outside. Within a range the earlier candidate wins, and with
    /// none the answer is 127.0.0.1.
    /// </summary>
    [Theory]
    [InlineData("8.8.8.8,10.1.1.1,192.168.0.7,172.20.0.1", "192.168.0.7")]
    [InlineData("172.20.0.1,10.1.1.1", "10.1.1.1")]
    [InlineData("172.32.0.1,172.31.9.9,172.16.0.1", "172.31.9.9")]
    [InlineData("8.8.8.8,172.15.0.1", "127.0.0.1")]
    [InlineData("", "127.0.0.1")]
    public void PickLanIp_prefers_home_then_office_private_ranges(string candidates, string expected)
    {
        // Splitting an empty string would give one empty candidate, so the empty row builds an
        // empty array instead.
        var list = candidates.Length == 0 ? new string[0] : candidates.Split(',');
        Assert.Equal(expected, LocalAddress.PickLanIp(list));
    }

    [Theory]
    [InlineData(7777, "IP: 10.0.0.2")]
    [InlineData(9000, "IP: 10.0.0.2:9000")]
    public void Describe_shows_the_port_only_when_not_default(int port, string expected)
    {
        Assert.Equal(expected, LocalAddress.Describe("10.0.0.2", (ushort)port));
    }
}
