/*
 * Plain data classes that System.Text.Json maps to snake_case keys through JsonPropertyName.
 * Together they form the request and response bodies for pairing, check-in, heartbeat, event and
 * web-history exchanges. The id and secret in a pair response use the same types as the device_id
 * and device_secret that each of the four later request types sends. Strings default to empty and
 * lists to new instances, so a key missing from incoming JSON leaves an empty value rather than
 * null; only the nested object properties are nullable. Every time value is carried as an unparsed
 * string.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TorviZo.Agent.Contracts;

/// <summary>
/// Body sent to pair a device. Os falls back to "Windows" when the caller does not set it, so it is
/// always serialized with some value.
/// </summary>
public sealed class PairRequest
{
    [JsonPropertyName("pair_code")]
    public string PairCode { get; set; } = "";

    [JsonPropertyName("device_name")]
    public string DeviceName { get; set; } = "";

    [JsonPropertyName("device_uuid")]
    public string DeviceUuid { get; set; } = "";

    [JsonPropertyName("os")]
    public string Os { get; set; } = "Windows";
}

/// <summary>
/// Device is nullable, so a reply without a device object deserializes with Device null, and
/// callers must check it before use.
/// </summary>
public sealed class PairResponse
{
    [JsonPropertyName("device_id")]
    public long DeviceId { get; set; }

    [JsonPropertyName("device_secret")]
    public string DeviceSecret { get; set; } = "";

    [JsonPropertyName("device")]
    public DeviceDto? Device { get; set; }
}

/// <summary>
/// Carries the credentials plus the domain list the sender reports as currently effective. An unset
/// list serializes as an empty array, not null.
/// </summary>
public sealed class CheckinRequest
{
    [JsonPropertyName("device_id")]
    public long DeviceId { get; set; }

    [JsonPropertyName("device_secret")]
    public string DeviceSecret { get; set; } = "";

    [JsonPropertyName("agent_version")]
    public string AgentVersion { get; set; } = "";

    [JsonPropertyName("effective_blocked_domains")]
    public List<string> EffectiveBlockedDomains { get; set; } = new();
}

/// <summary>
/// Each nested object here may be null if its key is omitted, while the two lists and ServerTime
/// fall back to empty. Study-mode flags can arrive in Device, EffectiveState, Policy and StudyMode,
/// and nothing in these types reconciles them.
/// </summary>
public sealed class CheckinResponse
{
    [JsonPropertyName("device")]
    public DeviceDto? Device { get; set; }

    [JsonPropertyName("effective_state")]
    public EffectiveStateDto? EffectiveState { get; set; }

    [JsonPropertyName("policy")]
    public PolicyDto? Policy { get; set; }

    [JsonPropertyName("study_mode")]
    public StudyModeDto? StudyMode { get; set; }

    [JsonPropertyName("blocked_domains")]
    public List<string> BlockedDomains { get; set; } = new();

    [JsonPropertyName("blocked_processes")]
    public List<string> BlockedProcesses { get; set; } = new();

    /// <summary>
    /// Kept as text, so any conversion to a date is left to the reader.
    /// </summary>
    [JsonPropertyName("server_time")]
    public string ServerTime { get; set; } = "";
}

/// <summary>
/// Authenticated body with only the credentials and no payload.
/// </summary>
public sealed class HeartbeatRequest
{
    [JsonPropertyName("device_id")]
    public long DeviceId { get; set; }

    [JsonPropertyName("device_secret")]
    public string DeviceSecret { get; set; } = "";
}

/// <summary>
/// Ok defaults to false, so a body without the ok key reads as false.
/// </summary>
public sealed class HeartbeatResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; set; }
}

/// <summary>
/// Events are sent as a batch. An empty Events list still serializes as an empty array next to the
/// credentials.
/// </summary>
public sealed class AgentEventsRequest
{
    [JsonPropertyName("device_id")]
    public long DeviceId { get; set; }

    [JsonPropertyName("device_secret")]
    public string DeviceSecret { get; set; } = "";

    [JsonPropertyName("events")]
    public List<AgentEventDto> Events { get; set; } = new();
}

public sealed class WebHistoryRequest
{
    [JsonPropertyName("device_id")]
    public long DeviceId { get; set; }

    [JsonPropertyName("device_secret")]
    public string DeviceSecret { get; set; } = "";

    [JsonPropertyName("entries")]
    public List<WebHistoryEntryDto> Entries { get; set; } = new();
}

/// <summary>
/// Device as reported in responses. The effective_* and next_change_at strings default to empty
/// when absent, so callers cannot tell a missing value from an empty one.
/// </summary>
public sealed class DeviceDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("online")]
    public bool Online { get; set; }

    [JsonPropertyName("study_mode_enabled")]
    public bool StudyModeEnabled { get; set; }

    [JsonPropertyName("current_status_label")]
    public string CurrentStatusLabel { get; set; } = "";

    [JsonPropertyName("effective_source")]
    public string EffectiveSource { get; set; } = "";

    [JsonPropertyName("effective_reason")]
    public string EffectiveReason { get; set; } = "";

    [JsonPropertyName("effective_ends_at")]
    public string EffectiveEndsAt { get; set; } = "";

    [JsonPropertyName("next_change_at")]
    public string NextChangeAt { get; set; } = "";

    [JsonPropertyName("last_seen_at")]
    public string LastSeenAt { get; set; } = "";
}

/// <summary>
/// Policy is the only nullable member. Its four flags are a subset of those in PolicyDto.
/// </summary>
public sealed class EffectiveStateDto
{
    [JsonPropertyName("study_mode_enabled")]
    public bool StudyModeEnabled { get; set; }

    [JsonPropertyName("policy")]
    public EffectivePolicyDto? Policy { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; } = "";

    [JsonPropertyName("reason")]
    public string Reason { get; set; } = "";

    [JsonPropertyName("domains")]
    public List<string> Domains { get; set; } = new();

    [JsonPropertyName("processes")]
    public List<string> Processes { get; set; } = new();

    [JsonPropertyName("active_features")]
    public List<string> ActiveFeatures { get; set; } = new();

    [JsonPropertyName("ends_at")]
    public string EndsAt { get; set; } = "";

    [JsonPropertyName("next_change_at")]
    public string NextChangeAt { get; set; } = "";
}

public sealed class EffectivePolicyDto
{
    [JsonPropertyName("study_mode_enabled")]
    public bool StudyModeEnabled { get; set; }

    [JsonPropertyName("game_block_enabled")]
    public bool GameBlockEnabled { get; set; }

    [JsonPropertyName("content_filter_enabled")]
    public bool ContentFilterEnabled { get; set; }

    [JsonPropertyName("web_history_enabled")]
    public bool WebHistoryEnabled { get; set; }
}

public sealed class StudyModeDto
{
    [JsonPropertyName("study_mode_enabled")]
    public bool StudyModeEnabled { get; set; }

    [JsonPropertyName("allowed_processes")]
    public List<string> AllowedProcesses { get; set; } = new();

    [JsonPropertyName("allowed_domains")]
    public List<string> AllowedDomains { get; set; } = new();

    /// <summary>
    /// Starts as "blocklist", so a payload without enforcement_mode deserializes with that value
    /// rather than an empty string.
    /// </summary>
    [JsonPropertyName("enforcement_mode")]
    public string EnforcementMode { get; set; } = "blocklist";
}

/// <summary>
/// Holds the four flags of EffectivePolicyDto plus enforcement mode and the allow and feature
/// lists. It uses the same "blocklist" default as StudyModeDto.
/// </summary>
public sealed class PolicyDto
{
    [JsonPropertyName("content_filter_enabled")]
    public bool ContentFilterEnabled { get; set; }

    [JsonPropertyName("game_block_enabled")]
    public bool GameBlockEnabled { get; set; }

    [JsonPropertyName("web_history_enabled")]
    public bool WebHistoryEnabled { get; set; }

    [JsonPropertyName("study_mode_enabled")]
    public bool StudyModeEnabled { get; set; }

    [JsonPropertyName("enforcement_mode")]
    public string EnforcementMode { get; set; } = "blocklist";

    [JsonPropertyName("allowed_processes")]
    public List<string> AllowedProcesses { get; set; } = new();

    [JsonPropertyName("allowed_domains")]
    public List<string> AllowedDomains { get; set; } = new();

    [JsonPropertyName("active_features")]
    public List<string> ActiveFeatures { get; set; } = new();
}

/// <summary>
/// One entry in an AgentEventsRequest batch. Type and Message are free text, and no set of allowed
/// values is enforced here.
/// </summary>
public sealed class AgentEventDto
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = "";

    [JsonPropertyName("message")]
    public string Message { get; set; } = "";

    [JsonPropertyName("occurred_at")]
    public string OccurredAt { get; set; } = "";
}

/// <summary>
/// One visited page in a WebHistoryRequest. VisitedAt is a string, like every other timestamp in
/// these contracts.
/// </summary>
public sealed class WebHistoryEntryDto
{
    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("title")]
    public string Title { get; set; } = "";

    [JsonPropertyName("visited_at")]
    public string VisitedAt { get; set; } = "";
}
