/*
 * Holds a binding's scale, silo, capacity and threshold settings as an immutable positional
 * record, and two instances are equal when every field matches.
 */
using System;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// SiloUid is optional.
/// </summary>
public sealed record LoggerMaintenanceTargetBinding(
    Guid InstallationScaleUid,
    Guid DeploymentScaleBindingUid,
    long BindingGeneration,
    int SuggestedLocalScaleId,
    Guid? SiloUid,
    string DisplayName,
    string Location,
    string MaterialName,
    decimal CapacityKg,
    decimal JitterThresholdKg,
    string ExpectedProtocol,
    bool HardwareConfirmed,
    bool BaselineEstablished);
