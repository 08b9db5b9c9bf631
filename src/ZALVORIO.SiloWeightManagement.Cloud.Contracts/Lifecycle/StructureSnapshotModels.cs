/*
 * Immutable record shapes that describe structure objects and the loggers a lifecycle operation
 * touches.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Holds an object's lifecycle state and active flag as they were before an operation; revision
/// defaults to 0 and archived revision to null.
/// </summary>
public sealed record StructureStateSnapshot(
    StructureSnapshotObjectType ObjectType,
    int ObjectId,
    int? ParentId,
    string? PriorLifecycleState,
    bool PriorIsActive,
    bool ChangedByOperation,
    DateTime? PriorLifecycleChangedAtUtc,
    Guid? PriorLifecycleOperationUid,
    long PriorLifecycleRevision = 0,
    long? ArchivedLifecycleRevision = null);

/// <summary>
/// Names one station and its unit and installation, plus its device binding, deployment and
/// assignment with their generations.
/// </summary>
public sealed record StructureLoggerImpact(
    Guid StationUid,
    int StationId,
    string? StationSerial,
    string Name,
    int UnitId,
    string UnitName,
    Guid InstallationUid,
    long OwnershipRevision,
    bool Online,
    Guid DeviceId,
    Guid StationDeviceBindingId,
    long StationDeviceBindingGeneration,
    Guid DeploymentUid,
    long DeploymentGeneration,
    Guid AssignmentUid,
    long AssignmentGeneration);
