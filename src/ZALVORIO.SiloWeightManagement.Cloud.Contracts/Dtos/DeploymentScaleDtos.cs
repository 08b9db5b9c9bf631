/*
 * Records for a deployment's scale bindings and for applying legacy ownership, whose response
 * returns a status with an optional action id or stop reason.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record DeploymentScaleBindingItem(
    Guid DeploymentScaleBindingUid,
    Guid InstallationScaleUid,
    int LocalScaleId,
    long BindingGeneration);

public sealed record LegacyOwnershipApplyRequest(
    string EvidenceFingerprint,
    string? EvidenceNotes);

public sealed record LegacyOwnershipApplyResponse(
    string Status,
    Guid? OwnershipActionUid,
    string? StopReason);
