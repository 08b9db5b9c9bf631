/*
 * Immutable record describing one logger maintenance target: its transition, stage, unit,
 * deployment, assignment and station identifiers, two flags, and its scale bindings.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// The station, ownership revision, deployment and assignment uid and generation fields match those
/// a binding confirmation request sends back; the bindings are exposed read-only.
/// </summary>
public sealed record LoggerMaintenanceTargetResponse(
    System.Guid TransitionUid,
    LoggerReplacementMode ReplacementMode,
    LoggerMaintenanceStage Stage,
    int UnitId,
    System.Guid UnitUid,
    string UnitName,
    System.Guid InstallationUid,
    System.Guid DeploymentUid,
    long DeploymentGeneration,
    System.Guid AssignmentUid,
    long AssignmentGeneration,
    System.Guid TargetStationUid,
    long ExpectedOwnershipRevision,
    bool HardwareRebindingRequired,
    bool ActivationAllowed,
    System.Collections.Generic.IReadOnlyList<LoggerMaintenanceTargetBinding> ScaleBindings);
