using System.Text.Json;
using TorviZo.Agent.Contracts;

namespace TorviZo.Agent.Tests;

public class ContractsTests
{
    [Fact]
    public void Pairing_UsesWireNamesAndDefaults()
    {
        var json = JsonSerializer.Serialize(new PairRequest { PairCode = "123456", DeviceName = "PC", DeviceUuid = "u-1" });
        // The exact string pins field order, wire names and the "os" default that the caller never
        // set.
        Assert.Equal("""{"pair_code":"123456","device_name":"PC","device_uuid":"u-1","os":"Windows"}""", json);

        // "device" is omitted here, which must leave Device null rather than an empty object.
        var response = JsonSerializer.Deserialize<PairResponse>("""{"device_id":7,"device_secret":"s"}""")!;
        Assert.Equal(7, response.DeviceId);
        Assert.Equal("s", response.DeviceSecret);
        Assert.Null(response.Device);
    }

    [Fact]
    public void Checkin_ReadsEverySectionOfTheResponse()
    {
        // server_time is not a date and must still come through as-is; study_mode omits
        // enforcement_mode on purpose.
        var response = JsonSerializer.Deserialize<CheckinResponse>("""
            {
              "device": {"id": 7, "name": "PC", "online": true, "effective_ends_at": "2026-12-13T12:00:00Z"},
              "effective_state": {"source": "schedule", "policy": {"game_block_enabled": true}, "domains": ["a.com"]},
              "policy": {"content_filter_enabled": true, "enforcement_mode": "allowlist", "allowed_domains": ["b.com"]},
              "study_mode": {"study_mode_enabled": true, "allowed_processes": ["word.exe"]},
              "blocked_domains": ["a.com"],
              "blocked_processes": ["game.exe"],
              "server_time": "not a date"
            }
            """)!;

        Assert.Equal(7, response.Device!.Id);
        Assert.True(response.Device.Online);
        Assert.Equal("2026-12-13T12:00:00Z", response.Device.EffectiveEndsAt);
        Assert.Equal("schedule", response.EffectiveState!.Source);
        Assert.True(response.EffectiveState.Policy!.GameBlockEnabled);
        Assert.Equal(["a.com"], response.EffectiveState.Domains);
        Assert.True(response.Policy!.ContentFilterEnabled);
        Assert.Equal("allowlist", response.Policy.EnforcementMode);
        Assert.Equal(["b.com"], response.Policy.AllowedDomains);
        Assert.True(response.StudyMode!.StudyModeEnabled);
        // The default "blocklist" holds even though the policy section says "allowlist"; sections
        // do not influence each other.
        Assert.Equal("blocklist", response.StudyMode.EnforcementMode);
        Assert.Equal(["word.exe"], response.StudyMode.AllowedProcesses);
        Assert.Equal(["a.com"], response.BlockedDomains);
        Assert.Equal(["game.exe"], response.BlockedProcesses);
        Assert.Equal("not a date", response.ServerTime);

        var request = JsonSerializer.Serialize(new CheckinRequest { DeviceId = 7, DeviceSecret = "s", AgentVersion = "1.0" });
        // An unset list must serialize as [], never null or absent.
        Assert.Contains("\"effective_blocked_domains\":[]", request);
    }

    [Fact]
    public void HeartbeatEventsAndHistory_CarryDeviceAndItems()
    {
        // Exact JSON comparisons pin the authentication fields and item layout shared by
        // heartbeat, events and history.
        Assert.Equal("""{"device_id":7,"device_secret":"s"}""",
            JsonSerializer.Serialize(new HeartbeatRequest { DeviceId = 7, DeviceSecret = "s" }));
        Assert.True(JsonSerializer.Deserialize<HeartbeatResponse>("""{"ok":true}""")!.Ok);

        var events = new AgentEventsRequest { DeviceId = 7, DeviceSecret = "s" };
        events.Events.Add(new AgentEventDto { Type = "blocked", Message = "game.exe", OccurredAt = "t1" });
        Assert.Equal("""{"device_id":7,"device_secret":"s","events":[{"type":"blocked","message":"game.exe","occurred_at":"t1"}]}""",
            JsonSerializer.Serialize(events));

        var history = new WebHistoryRequest { DeviceId = 7, DeviceSecret = "s" };
        history.Entries.Add(new WebHistoryEntryDto { Url = "https://a.com/", Title = "A", VisitedAt = "t2" });
        Assert.Equal("""{"device_id":7,"device_secret":"s","entries":[{"url":"https://a.com/","title":"A","visited_at":"t2"}]}""",
            JsonSerializer.Serialize(history));
    }
}
