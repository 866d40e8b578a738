namespace TorviZo.Agent.Enforcement;

/// <summary>
/// Every string is optional; a null counts as empty in the cache key.
/// </summary>
public sealed class ProcessEvidence
{
    public string? ExeName { get; set; }

    public string? FullPath { get; set; }

    public string? ParentExeName { get; set; }

    public int SessionId { get; set; }
}
