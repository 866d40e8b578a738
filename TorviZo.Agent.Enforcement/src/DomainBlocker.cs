using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using TorviZo.Agent.Core;

namespace TorviZo.Agent.Enforcement;

/// <summary>
/// Kiểm soát trang web bằng cách ghi Hosts file.
/// Hosts file là giải pháp đơn giản nhất, không phụ thuộc vào bên thứ ba và hoạt động tốt trên Windows.
/// </summary>
public sealed class DomainBlocker
{
    /// <summary>
    /// Both markers are matched against whole lines by RemoveManagedSection, so changing either
    /// text would leave sections written earlier in the file for good.
    /// </summary>
    private const string BeginMarker = "# BEGIN TORVIZO MANAGED BLOCK";
    private const string EndMarker = "# END TORVIZO MANAGED BLOCK";

    public string HostsPath { get; }

    /// <summary>
    /// Guards _status, which Apply, FlushDns and GetStatus may touch from different threads.
    /// </summary>
    private readonly object _sync = new();
    private readonly DomainBlockerStatus _status = new();

    public DomainBlocker(string? hostsPath = null)
    {
        // With no path given, Windows uses the hosts file under the system folder
        // (drivers\etc\hosts), and every other platform uses /etc/hosts.
        HostsPath = hostsPath ?? (OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts")
            : "/etc/hosts");

        _status.HostsPath = HostsPath;
    }

    /// <summary>
    /// A disabled policy, or one that leaves no domains after filtering, still rewrites the file
    /// without the managed section, so it works as an unblock. The policyHash is only recorded in
    /// the status and log.
    /// </summary>
    public void Apply(bool enabled, IReadOnlyCollection<string> domains, string policyHash)
    {
        var normalized = domains
            .Select(NormalizeDomain)
            .Where(x => !string.IsNullOrWhiteSpace(x) && !ProtectedDomains.Contains(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var expanded = ExpandDomains(normalized);

        try
        {
            if (!File.Exists(HostsPath))
            {
                // A missing hosts file is not created. The throw sends control to the catch below,
                // which records the error.
                throw new FileNotFoundException("Hosts file not found", HostsPath);
            }

            var current = File.ReadAllText(HostsPath);
            var preserved = RemoveManagedSection(current);

            var updated = preserved;

            // The new section always goes at the end, after whatever content the file already had
            // outside the markers.
            if (enabled && expanded.Count > 0)
            {
                var block = BuildManagedSection(expanded);
                updated = EnsureTrailingNewline(preserved) + block;
            }

            // The comparison ignores CRLF versus LF, so a file that differs only in line endings
            // is not rewritten and no flush is run.
            var changed = NormalizeLineEndings(current) != NormalizeLineEndings(updated);

            if (changed)
            {
                File.WriteAllText(HostsPath, updated, Encoding.UTF8);
                FlushDns();
            }

            lock (_sync)
            {
                _status.Enabled = enabled && expanded.Count > 0;
                _status.DomainCount = normalized.Count;
                _status.ExpandedEntryCount = expanded.Count;
                _status.AppliedDomains = normalized.ToList();
                _status.AppliedHash = policyHash;
                _status.LastAppliedAt = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");
                _status.LastApplyMode = changed ? "written" : "unchanged";
                _status.LastError = "";
                _status.HostsPath = HostsPath;
            }

            FileLogger.Info($"DomainBlocker apply: enabled={enabled}; domains={normalized.Count}; expanded={expanded.Count}; changed={changed}; hosts={HostsPath}; hash={policyHash}");
        }
        catch (Exception ex)
        {
            // On failure only the error fields change, so the counts, domains and hash from the
            // last successful apply stay visible.
            lock (_sync)
            {
                _status.LastError = ex.Message;
                _status.LastApplyMode = "error";
                _status.HostsPath = HostsPath;
            }

            FileLogger.Error("DomainBlocker apply failed: " + ex.Message);
        }
    }

    public DomainBlockerStatus GetStatus()
    {
        lock (_sync)
        {
            // Returns a copy with a new AppliedDomains list, so callers can't change the shared
            // state outside the lock.
            return new DomainBlockerStatus
            {
                Enabled = _status.Enabled,
                DomainCount = _status.DomainCount,
                ExpandedEntryCount = _status.ExpandedEntryCount,
                AppliedDomains = _status.AppliedDomains.ToList(),
                LastAppliedAt = _status.LastAppliedAt,
                LastApplyMode = _status.LastApplyMode,
                LastError = _status.LastError,
                AppliedHash = _status.AppliedHash,
                HostsPath = _status.HostsPath,
                LastDnsFlushAt = _status.LastDnsFlushAt,
                LastDnsFlushError = _status.LastDnsFlushError
            };
        }
    }

    public static string NormalizeDomain(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "";
        }

        var value = raw.Trim().ToLowerInvariant();

        if (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            // If the URL can't be parsed, the splits below still strip the path and port. "https"
            // would remain, and since it has no dot the result is "".
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                value = uri.Host.ToLowerInvariant();
            }
        }

        value = value.Split('/')[0];
        value = value.Split(':')[0];
        value = value.Trim().Trim('.');

        if (string.IsNullOrWhiteSpace(value) || !value.Contains('.'))
        {
            return "";
        }

        return value;
    }

    private static List<string> ExpandDomains(IEnumerable<string> domains)
    {
        var expanded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var domain in domains)
        {
            expanded.Add(domain);

            if (!domain.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                expanded.Add("www." + domain);
            }
        }

        return expanded.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static string BuildManagedSection(IEnumerable<string> expandedDomains)
    {
        var sb = new StringBuilder();

        sb.AppendLine(BeginMarker);

        foreach (var domain in expandedDomains)
        {
            sb.AppendLine($"127.0.0.1 {domain}");
        }

        sb.AppendLine(EndMarker);

        return sb.ToString();
    }

    /// <summary>
    /// Keeps every line outside BEGIN/END pairs. After a begin marker with no matching end, every
    /// later line is dropped. Trailing blank lines are trimmed, and an empty result returns "" so
    /// no stray newline is written.
    /// </summary>
    private static string RemoveManagedSection(string content)
    {
        var normalized = NormalizeLineEndings(content);
        var lines = normalized.Split('\n');
        var result = new List<string>();
        var skip = false;

        foreach (var rawLine in lines)
        {
            var line = rawLine.TrimEnd('\r');

            if (line == BeginMarker)
            {
                skip = true;
                continue;
            }

            if (line == EndMarker)
            {
                skip = false;
                continue;
            }

            if (!skip)
            {
                result.Add(line);
            }
        }

        var output = string.Join(Environment.NewLine, result).TrimEnd();

        if (!string.IsNullOrWhiteSpace(output))
        {
            return output + Environment.NewLine;
        }

        return "";
    }

    /// <summary>
    /// Runs "ipconfig /flushdns" with no window and waits up to five seconds. Failures are logged
    /// and recorded but never thrown, so a flush error doesn't turn a successful write into an
    /// error.
    /// </summary>
    private void FlushDns()
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo
            {
                FileName = "ipconfig",
                Arguments = "/flushdns",
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });

            // Process.Start can return null, hence the null check. The flush time is recorded once
            // the wait returns.
            p?.WaitForExit(5000);

            lock (_sync)
            {
                _status.LastDnsFlushAt = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");
                _status.LastDnsFlushError = "";
            }
        }
        catch (Exception ex)
        {
            lock (_sync)
            {
                _status.LastDnsFlushError = ex.Message;
            }

            FileLogger.Warn("DomainBlocker DNS flush failed: " + ex.Message);
        }
    }

    private static string NormalizeLineEndings(string input)
    {
        return input.Replace("\r\n", "\n").Replace("\r", "\n");
    }

    private static string EnsureTrailingNewline(string input)
    {
        // An empty file stays empty, so the managed section starts on the first line.
        if (string.IsNullOrEmpty(input))
        {
            return "";
        }

        if (!input.EndsWith(Environment.NewLine))
        {
            return input + Environment.NewLine;
        }

        return input;
    }

    /// <summary>
    /// Domains that are never written to the hosts file, even when a policy lists them. They are
    /// compared after normalizing, ignoring case.
    /// </summary>
    private static readonly HashSet<string> ProtectedDomains = new(StringComparer.OrdinalIgnoreCase)
    {
        "torvizo.com",
        "www.torvizo.com",
    };
}
