/*
 * Carries the ownership revision the caller expects when cancelling logger maintenance.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

public sealed record CancelLoggerMaintenanceRequest(long ExpectedOwnershipRevision);
