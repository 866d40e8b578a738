using TorviZo.Agent.Enforcement;

namespace TorviZo.Agent.Tests;

public sealed class DomainBlockerTests : IDisposable
{
    /// <summary>
    /// Uses \n endings; the disable test expects the file back with Environment.NewLine endings.
    /// </summary>
    private const string Original = "127.0.0.1 localhost\n10.0.0.5 nas.lan\n";
    private readonly string _hosts = Path.GetTempFileName();

    public DomainBlockerTests() => File.WriteAllText(_hosts, Original);

    public void Dispose() => File.Delete(_hosts);

    [Fact]
    public void Apply_WritesOneSectionAndKeepsOtherLines()
    {
        var blocker = new DomainBlocker(_hosts);
        // The inputs carry a scheme, path, capitals, a port and two names that must not appear in
        // the written section.
        blocker.Apply(true, ["https://Game.com/play", "chat.net:443", "torvizo.com", "localhost"], "h1");

        var lines = File.ReadAllLines(_hosts);
        Assert.Equal(
            ["127.0.0.1 localhost", "10.0.0.5 nas.lan", "# BEGIN TORVIZO MANAGED BLOCK",
             "127.0.0.1 chat.net", "127.0.0.1 game.com", "127.0.0.1 www.chat.net", "127.0.0.1 www.game.com",
             "# END TORVIZO MANAGED BLOCK"],
            lines);

        var status = blocker.GetStatus();
        Assert.Equal((true, 2, 4, "written", "h1", ""), (status.Enabled, status.DomainCount, status.ExpandedEntryCount, status.LastApplyMode, status.AppliedHash, status.LastError));
        Assert.Equal(["chat.net", "game.com"], status.AppliedDomains);
    }

    [Fact]
    public void Apply_SameDomainsOrOnlyOtherLineEnds_LeavesFileUnchanged()
    {
        var blocker = new DomainBlocker(_hosts);
        blocker.Apply(true, ["game.com"], "h1");
        // Turning only the line endings into CRLF must still count as unchanged, and the file must
        // not be rewritten.
        var crlf = File.ReadAllText(_hosts).Replace("\n", "\r\n");
        File.WriteAllText(_hosts, crlf);

        blocker.Apply(true, ["game.com"], "h1");

        Assert.Equal("unchanged", blocker.GetStatus().LastApplyMode);
        Assert.Equal(crlf, File.ReadAllText(_hosts));
    }

    [Fact]
    public void Apply_Disabled_RemovesSection()
    {
        var blocker = new DomainBlocker(_hosts);
        blocker.Apply(true, ["game.com"], "h1");
        blocker.Apply(false, ["game.com"], "h2");

        // After removal, the untouched lines come back with the platform newline.
        Assert.Equal(Original.Replace("\n", Environment.NewLine), File.ReadAllText(_hosts));
        Assert.False(blocker.GetStatus().Enabled);
    }

    [Fact]
    public void Apply_MissingHostsFile_RecordsErrorWithoutThrowing()
    {
        // A missing hosts file is reported through status rather than an exception.
        var blocker = new DomainBlocker(_hosts + ".missing");
        blocker.Apply(true, ["game.com"], "h1");

        var status = blocker.GetStatus();
        Assert.Equal("error", status.LastApplyMode);
        Assert.NotEmpty(status.LastError);
    }

    /// <summary>
    /// localhost reduces to an empty string, the result for a host that is never blocked.
    /// </summary>
    [Theory]
    [InlineData("https://Example.com/path?q=1", "example.com")]
    [InlineData("example.com/path:8080", "example.com")]
    [InlineData("example.com:8080", "example.com")]
    [InlineData(".example.com.", "example.com")]
    [InlineData("localhost", "")]
    public void NormalizeDomain_ReducesToBareHost(string raw, string expected)
    {
        Assert.Equal(expected, DomainBlocker.NormalizeDomain(raw));
    }
}
