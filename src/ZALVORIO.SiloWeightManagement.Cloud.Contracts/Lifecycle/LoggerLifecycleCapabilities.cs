/*
 * Holds the logger lifecycle protocol's version number and its string identifiers for the protocol
 * and each capability, plus a read-only list that names all seven string identifiers as
 * implemented.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Protocol identifiers for logger lifecycle capabilities.
/// </summary>
public static class LoggerLifecycleCapabilities
{
    public const int ProtocolVersion = 1;
    public const string Protocol = "logger-lifecycle-v1";
    public const string DurableState = "durable-lifecycle-state-v1";
    public const string FinalSyncReceipt = "final-sync-receipt-v1";
    public const string NormalUnlinkFreeze = "normal-unlink-freeze-v1";
    public const string LocalSeal = "local-deployment-seal-v1";
    public const string AssignmentFencing = "assignment-fencing-v1";
    public const string ReplacementBaseline = "replacement-baseline-v1";

    /// <summary>
    /// The list is not in declaration order (FinalSyncReceipt comes after NormalUnlinkFreeze), so
    /// match entries by value, not by position.
    /// </summary>
    public static readonly IReadOnlyList<string> CurrentlyImplemented = [Protocol, DurableState, NormalUnlinkFreeze, FinalSyncReceipt, LocalSeal, AssignmentFencing, ReplacementBaseline];
}
