using TorviZo.Agent.Enforcement;

namespace TorviZo.Agent.Tests;

public class EnforcementTests
{
    [Fact]
    public void Decisions_PairActionWithDefaults()
    {
        // Defaults asserted here: confidence is 0 for Allow, 50 for Audit and 80 for Block, and
        // KillTree is false unless requested.
        var allow = EnforcementDecision.Allow("ok");
        var audit = EnforcementDecision.Audit("unknown", "Unknown program");
        var block = EnforcementDecision.Block("game", killTree: true);

        Assert.Equal((EnforcementAction.Allow, 0, "ok", false), (allow.Action, allow.ConfidenceScore, allow.ReasonText, allow.KillTree));
        Assert.Equal((EnforcementAction.Audit, 50, "Unknown program", false), (audit.Action, audit.ConfidenceScore, audit.ReasonText, audit.KillTree));
        Assert.Equal((EnforcementAction.Block, 80, "game", true), (block.Action, block.ConfidenceScore, block.ReasonText, block.KillTree));
    }

    [Fact]
    public void Sightings_CountPerIdentityAndRestartAfterGap()
    {
        IProcessSeenCache cache = new InMemoryProcessSeenCache();
        ProcessEvidence Evidence(string name, int session) =>
            new() { ExeName = name, FullPath = @"C:\Games\" + name, ParentExeName = "explorer.exe", SessionId = session };

        var state = cache.Register(Evidence("game.exe", 1));
        Assert.Equal(1, state.HitCount);
        // Different case hits the same identity, so the count goes to 2.
        Assert.Equal(2, cache.Register(Evidence("GAME.EXE", 1)).HitCount);
        // The same exe in another session starts its own count at 1.
        Assert.Equal(1, cache.Register(Evidence("game.exe", 2)).HitCount);

        // Backdating the shared state by 31 seconds, more than the 30-second window, forces a
        // restart. This works only because the cache returns the same instance.
        state.LastSeenAtUtc -= TimeSpan.FromSeconds(31);
        Assert.Equal(1, cache.Register(Evidence("game.exe", 1)).HitCount);
    }
}
