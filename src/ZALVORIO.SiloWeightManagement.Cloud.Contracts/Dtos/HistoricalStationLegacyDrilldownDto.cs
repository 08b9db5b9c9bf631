namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// Read-only station summary returned inside quarantined record drilldown.
/// It establishes what the legacy evidence appears to prove without treating
/// the current string spill fields as an upgraded canonical ownership root.
/// </summary>
public sealed record LegacyOwnershipReviewSummary(
    int StationId,
    Guid StationUid,
    string? StationSerial,
    string OwnershipState,
    IReadOnlyList<string> DiagnosticCodes,
    string DeviceSecurityMode,
    DateTime RegisteredAtUtc,
    DateTime? LastSeenAtUtc,
    long OwnershipRevision,
    int? LegacyFarmId,
    string? LegacyCustomer,
    string? LegacyPlant,
    string? LegacyUnit,
    string? LegacyInstaller,
    int ScaleCount,
    int PresentScaleCount,
    long EventCount,
    long? EventMinId,
    long? EventMaxId,
    DateTime? EventFromUtc,
    DateTime? EventToUtc,
    string CanonicalGraphStatus,
    int ActiveAssignmentCount,
    int DeploymentReferenceCount,
    int DeviceBindingCount,
    int PendingMigrationCount,
    LegacyOwnershipReviewState? ReviewState,
    LegacyHistoricalDisposition? HistoricalDisposition,
    string? EvidenceFingerprint,
    DateTime EvidenceGeneratedAtUtc,
    int? AppliedDeploymentId,
    string? OutcomeCode);
