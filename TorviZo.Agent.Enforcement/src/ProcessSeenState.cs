namespace TorviZo.Agent.Enforcement;

/// <summary>
/// The cache mutates this in place, so a returned instance keeps changing.
/// </summary>
public sealed class ProcessSeenState
{
    public DateTime FirstSeenAtUtc { get; set; }

    public DateTime LastSeenAtUtc { get; set; }

    public int HitCount { get; set; }
}
