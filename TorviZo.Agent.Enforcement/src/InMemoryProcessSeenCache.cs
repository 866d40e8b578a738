/*
 * Counts repeated sightings of one process identity, built from the executable name, full path,
 * parent executable name and session id. A count survives only while sightings come less than 30
 * seconds apart. Each call returns the shared, live state for that identity.
 */
using System.Collections.Concurrent;

namespace TorviZo.Agent.Enforcement;

public sealed class InMemoryProcessSeenCache : IProcessSeenCache
{
    private readonly ConcurrentDictionary<string, ProcessSeenState> _states = new(StringComparer.OrdinalIgnoreCase);
    private readonly TimeSpan _resetWindow = TimeSpan.FromSeconds(30);

    public ProcessSeenState Register(ProcessEvidence evidence)
    {
        // Null names become empty strings. The dictionary ignores case, so "A.EXE" and "a.exe"
        // under the same path, parent and session share a count.
        var key = string.Join(
            "|",
            evidence.ExeName ?? string.Empty,
            evidence.FullPath ?? string.Empty,
            evidence.ParentExeName ?? string.Empty,
            evidence.SessionId.ToString());

        var now = DateTime.UtcNow;
        return _states.AddOrUpdate(
            key,
            _ => new ProcessSeenState
            {
                FirstSeenAtUtc = now,
                LastSeenAtUtc = now,
                HitCount = 1
            },
            (_, existing) =>
            {
                lock (existing)
                {
                    // Example: sightings at 0s and 10s give HitCount 2. The next one at 45s is 35s
                    // after the last, which is past the window, so the first-seen time resets and
                    // the count goes back to 1.
                    if (now - existing.LastSeenAtUtc > _resetWindow)
                    {
                        existing.FirstSeenAtUtc = now;
                        existing.LastSeenAtUtc = now;
                        existing.HitCount = 1;
                        return existing;
                    }

                    // The state object is mutated in place and shared, so callers holding it see later
                    // updates; the lock keeps concurrent sightings of one identity from losing counts.
                    existing.LastSeenAtUtc = now;
                    existing.HitCount++;
                    return existing;
                }
            });
    }
}
