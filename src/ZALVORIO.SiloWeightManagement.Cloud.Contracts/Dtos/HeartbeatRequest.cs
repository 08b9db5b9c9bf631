/*
 * Positional record holding a station heartbeat: identity, send time, app version and platform,
 * plus optional scale health, deployment, capability and pending-count data.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// Only the first five parameters are required; the rest default to null, except ContractVersion,
/// which defaults to 1.
/// </summary>
public sealed record HeartbeatRequest(
    Guid StationUid,
    DateTime SentAtUtc,
    string AppVersion,
    int? AppBuild,
    string Platform,
    IReadOnlyList<ScaleHealthSummary>? Scales = null,
    int ContractVersion = 1,
    Guid? DeploymentUid = null,
    long? DeploymentGeneration = null,
    long? DeviceAssignmentGeneration = null,
    IReadOnlyList<string>? CapabilityFlags = null,
    string? LocalTransitionState = null,
    long? PendingEventCount = null,
    long? PendingJournalCount = null,
    IReadOnlyList<string>? LifecycleCapabilityFlags = null);
