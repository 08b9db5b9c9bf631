/*
 * Request and response records for reconciling legacy ownership. DataAnnotations attributes set
 * length and range limits on the request fields.
 */
using System.ComponentModel.DataAnnotations;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// The `property:` target puts each attribute on the generated property rather than the constructor
/// parameter. `ExpectedOwnershipRevision` must be at least 1, and `IdempotencyKey` must be 8 to 200
/// characters. The last two parameters have defaults, so callers may omit them.
/// </summary>
public sealed record LegacyOwnershipApprovalRequest(
    [property: Required, StringLength(128)] string EvidenceFingerprint,
    [property: Range(1, int.MaxValue)] int TargetUnitId,
    LegacyHistoricalDisposition HistoricalDisposition,
    DateTime OwnershipEffectiveFromUtc,
    long? ReviewedEventMinId,
    long? ReviewedEventMaxId,
    DateTime? ReviewedEventFromUtc,
    DateTime? ReviewedEventToUtc,
    [property: StringLength(1024)] string? Notes,
    [property: Required, StringLength(128)] string StationSerialConfirmation,
    [property: Required, StringLength(200, MinimumLength = 8)] string IdempotencyKey,
    [property: Range(1, long.MaxValue)] long ExpectedOwnershipRevision,
    bool ConfirmHistoryImpact = false,
    string? ApprovalFingerprint = null);

/// <summary>
/// Carries the same evidence, serial, idempotency and revision fields as the approval request, but
/// no target unit or reviewed event range.
/// </summary>
public sealed record LegacyOwnershipReviewDecisionRequest(
    [property: Required, StringLength(128)] string EvidenceFingerprint,
    [property: StringLength(1024)] string? Notes,
    [property: Required, StringLength(128)] string StationSerialConfirmation,
    [property: Required, StringLength(200, MinimumLength = 8)] string IdempotencyKey,
    [property: Range(1, long.MaxValue)] long ExpectedOwnershipRevision);

/// <summary>
/// Has no validation attributes, and the three identifier fields are nullable.
/// </summary>
public sealed record LegacyOwnershipReconciliationResponse(
    string Outcome,
    Guid? InstallationUid,
    Guid? DeploymentUid,
    Guid? AssignmentUid,
    long OwnershipRevision,
    int ResolvedEventCount,
    int QuarantinedEventCount,
    string ApprovalFingerprint);
