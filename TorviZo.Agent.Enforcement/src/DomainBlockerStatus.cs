/*
 * Holds a snapshot of the domain blocker's last apply and DNS flush, for reporting. The time
 * fields are preformatted strings. LastApplyMode is "written", "unchanged" or "error".
 */
namespace TorviZo.Agent.Enforcement;

public sealed class DomainBlockerStatus
{
    public bool Enabled { get; set; }

    public int DomainCount { get; set; }

    public int ExpandedEntryCount { get; set; }

    public List<string> AppliedDomains { get; set; } = new();

    public string LastAppliedAt { get; set; } = "";

    public string LastApplyMode { get; set; } = "";

    public string LastError { get; set; } = "";

    public string AppliedHash { get; set; } = "";

    public string HostsPath { get; set; } = "";

    public string LastDnsFlushAt { get; set; } = "";

    public string LastDnsFlushError { get; set; } = "";
}
