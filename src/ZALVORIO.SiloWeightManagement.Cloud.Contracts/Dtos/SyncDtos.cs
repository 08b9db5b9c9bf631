/*
 * Declares an immutable record carrying one logger deployment's identity, generation counters,
 * capability flags and scale bindings.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// Omitted trailing arguments default to no assignment UID, LegacyHistoryImportPolicy.None and
/// false.
/// </summary>
public sealed record ActiveLoggerDeployment(Guid DeploymentUid, long DeploymentGeneration, long DeviceAssignmentGeneration, bool VerifiedLegacy, IReadOnlyList<string> CapabilityFlags, IReadOnlyList<DeploymentScaleBindingItem> ScaleBindings, Guid? DeviceAssignmentUid = null, LegacyHistoryImportPolicy LegacyHistoryImportPolicy = LegacyHistoryImportPolicy.None, bool PreserveLocalOperationalStateOnInitialSync = false);
