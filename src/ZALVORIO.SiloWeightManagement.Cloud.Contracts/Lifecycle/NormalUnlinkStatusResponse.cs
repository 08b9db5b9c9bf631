/*
 * Status snapshot of a normal unlink transition, with progress flags, optional counts, an optional
 * blocking error code and timestamps.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Type and State are plain strings, not enums.
/// </summary>
public sealed record NormalUnlinkStatusResponse(
    Guid TransitionUid,
    string Type,
    string State,
    DateTime RequestedAtUtc,
    bool FreezeCompleted,
    long? FreezeEventWatermark,
    bool FinalSyncConfirmed,
    long? PendingJournalCount,
    long? PendingEventCount,
    bool LocalSealAcknowledged,
    string? BlockingErrorCode,
    DateTime? CompletedAtUtc);
