/*
 * Immutable positional record that confirms one scale binding, carrying identifiers, generation
 * counters and a baseline weight reading.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Records compare by value, so equal fields mean equal requests; the baseline weight is in
/// kilograms and has a UTC observation time.
/// </summary>
public sealed record LoggerMaintenanceBindingConfirmationRequest(
    System.Guid TargetStationUid,
    long ExpectedOwnershipRevision,
    System.Guid DeploymentUid,
    long DeploymentGeneration,
    System.Guid AssignmentUid,
    long AssignmentGeneration,
    System.Guid DeploymentScaleBindingUid,
    long BindingGeneration,
    int LocalScaleId,
    string HardwareFingerprint,
    string Protocol,
    decimal BaselineWeightKg,
    System.DateTime BaselineObservedAtUtc,
    bool BaselineStable,
    bool BaselineOverload,
    string BaselineFingerprint);
