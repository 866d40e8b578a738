/*
 * Records the result of one enforcement check: an action, a confidence score and a reason. The
 * Allow, Audit and Block factories set a different default confidence for each action: 0, 50 and
 * 80. In each one the reason text falls back to the reason code when none is given. Only Block can
 * set KillTree. The init-only properties fix a decision once it is built.
 */
namespace TorviZo.Agent.Enforcement;

public sealed class EnforcementDecision
{
    public EnforcementAction Action              { get; init; }
    public int               ConfidenceScore     { get; init; }
    public string            ReasonCode          { get; init; } = string.Empty;
    public string            ReasonText          { get; init; } = string.Empty;
    public bool              KillTree            { get; init; }

    public static EnforcementDecision Allow(string reasonCode, string? reasonText = null, int confidenceScore = 0) =>
        new()
        {
            Action          = EnforcementAction.Allow,
            ConfidenceScore = confidenceScore,
            ReasonCode      = reasonCode,
            ReasonText      = reasonText ?? reasonCode,
        };

    public static EnforcementDecision Audit(string reasonCode, string? reasonText = null, int confidenceScore = 50) =>
        new()
        {
            Action          = EnforcementAction.Audit,
            ConfidenceScore = confidenceScore,
            ReasonCode      = reasonCode,
            ReasonText      = reasonText ?? reasonCode,
        };

    public static EnforcementDecision Block(
        string reasonCode,
        string? reasonText = null,
        int confidenceScore = 80,
        bool killTree = false) =>
        new()
        {
            Action          = EnforcementAction.Block,
            ConfidenceScore = confidenceScore,
            ReasonCode      = reasonCode,
            ReasonText      = reasonText ?? reasonCode,
            KillTree        = killTree,
        };
}
