/*
 * Immutable positional records with no behaviour; the evidence response bundles a review summary,
 * raw JSON text and read-only lists of the target and scale records below.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record LegacyOwnershipEvidenceResponse(
    LegacyOwnershipReviewSummary Summary,
    string EvidenceJson,
    IReadOnlyList<LegacyOwnershipTargetItem> AvailableTargets,
    IReadOnlyList<LegacyOwnershipScaleItem> Scales);

public sealed record LegacyOwnershipTargetItem(
    int UnitId,
    string UnitName,
    int PlantId,
    string PlantName,
    int? CustomerId,
    string CustomerName,
    int InstallerId,
    string InstallerName);

/// <summary>
/// SiloId and SiloIsActive are nullable, so a scale entry can carry no silo values.
/// </summary>
public sealed record LegacyOwnershipScaleItem(
    int CloudScaleId,
    int LocalScaleId,
    string Name,
    string SiloName,
    bool IsPresent,
    bool CloudIsActive,
    int? SiloId,
    bool? SiloIsActive);
