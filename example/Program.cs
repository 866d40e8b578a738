using System.Text.Json;
using TorviZo.Agent.Contracts;
using TorviZo.Agent.Enforcement;

// Exit code 2 marks wrong usage; 0 marks a completed run.
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: example <checkin-response.json> <hosts-file>");
    return 2;
}

var response = JsonSerializer.Deserialize<CheckinResponse>(File.ReadAllText(args[0]))!;

var blocker = new DomainBlocker(args[1]);
// A missing policy section counts as disabled, which the tests show removes the managed section.
blocker.Apply(
    enabled: response.Policy?.ContentFilterEnabled ?? false,
    domains: response.BlockedDomains,
    policyHash: response.ServerTime);

var status = blocker.GetStatus();
var indented = new JsonSerializerOptions { WriteIndented = true };

Console.WriteLine(File.ReadAllText(args[1]));
Console.WriteLine(JsonSerializer.Serialize(status, indented));
Console.WriteLine(JsonSerializer.Serialize(new CheckinRequest
{
    DeviceId = response.Device?.Id ?? 0,
    EffectiveBlockedDomains = status.AppliedDomains
}, indented));
return 0;
