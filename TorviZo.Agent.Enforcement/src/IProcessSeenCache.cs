namespace TorviZo.Agent.Enforcement;

public interface IProcessSeenCache
{
    /// <summary>
    /// Returns the identity's state after this sighting has been counted.
    /// </summary>
    ProcessSeenState Register(ProcessEvidence evidence);
}
