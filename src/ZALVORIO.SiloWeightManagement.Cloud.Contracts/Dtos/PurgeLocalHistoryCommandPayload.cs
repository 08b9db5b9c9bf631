/*
 * Immutable purge command payload pairing the binding, old deployment and old assignment
 * identifiers with generation numbers, plus an expected ownership revision and a disposition
 * string.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record PurgeLocalHistoryCommandPayload(
    Guid OperationUid,
    Guid StationUid,
    Guid DeviceId,
    Guid StationDeviceBindingId,
    long StationDeviceBindingGeneration,
    Guid OldDeploymentUid,
    long OldDeploymentGeneration,
    Guid OldAssignmentUid,
    long OldAssignmentGeneration,
    long ExpectedOwnershipRevision,
    string Disposition);
