/*
 * Carries one scale's two identifiers, local id, display name, readiness flags and state text.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Positional record: instances compare equal only when all seven values match.
/// </summary>
public sealed record LoggerMaintenanceScaleStatus(
    Guid InstallationScaleUid,
    Guid DeploymentScaleBindingUid,
    int LocalScaleId,
    string DisplayName,
    bool HardwareConfirmed,
    bool BaselineEstablished,
    string State);
