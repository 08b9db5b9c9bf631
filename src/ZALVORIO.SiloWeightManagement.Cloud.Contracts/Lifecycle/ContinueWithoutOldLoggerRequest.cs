/*
 * Request to continue without the old logger, explicitly confirming that its final sync is
 * skipped.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

public sealed record ContinueWithoutOldLoggerRequest(
    long ExpectedOwnershipRevision,
    Guid OldStationUid,
    string Reason,
    bool ConfirmFinalSyncWillBeSkipped);
