namespace TorviZo.Agent.Enforcement;

/// <summary>
/// Declaration order fixes the values 0, 1, 2; reordering changes them.
/// </summary>
public enum EnforcementAction
{
    Allow,
    Audit,
    Block
}
