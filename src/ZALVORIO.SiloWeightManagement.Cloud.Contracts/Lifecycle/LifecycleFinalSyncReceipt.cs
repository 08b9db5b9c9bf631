namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Canonical lifecycle protocol final sync receipt.
/// </summary>
public sealed record LifecycleFinalSyncReceipt(
    Guid ReceiptUid,
    Guid TransitionUid,
    Guid DeploymentUid,
    long DeploymentGeneration,
    Guid DeviceAssignmentUid,
    long AssignmentGeneration,
    long FreezeEventWatermark,
    long PendingJournalCount,
    long PendingEventCount,
    DateTime CreatedAtUtc,
    string Fingerprint
);
