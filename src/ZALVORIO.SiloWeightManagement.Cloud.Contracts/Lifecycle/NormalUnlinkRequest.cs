/*
 * Defines immutable JSON wire records for lifecycle calls: an unlink request with an optional
 * reason, an acknowledgement of a lifecycle step, and the reply to it. Each JSON property name is
 * fixed by an attribute, so renaming a C# parameter leaves the wire format unchanged.
 */
using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

public sealed record NormalUnlinkRequest(
    [property: JsonPropertyName("reason")] string? Reason = null);

/// <summary>
/// Identifies the step by transition UID and step sequence, and carries the expected deployment,
/// assignment and station-binding UIDs and generations. The trailing error, freeze-watermark and
/// final-sync fields default to null when absent.
/// </summary>
public sealed record LifecycleAcknowledgementRequest(
    [property: JsonPropertyName("transitionUid")] Guid TransitionUid,
    [property: JsonPropertyName("stepSequence")] long StepSequence,
    [property: JsonPropertyName("action")] LifecycleDesiredStepAction Action,
    [property: JsonPropertyName("outcome")] LifecycleAcknowledgementOutcome Outcome,
    [property: JsonPropertyName("durableLocalState")] string DurableLocalState,
    [property: JsonPropertyName("stepFingerprint")] string StepFingerprint,
    [property: JsonPropertyName("expectedDeploymentUid")] Guid ExpectedDeploymentUid,
    [property: JsonPropertyName("expectedDeploymentGeneration")] long ExpectedDeploymentGeneration,
    [property: JsonPropertyName("expectedDeviceAssignmentUid")] Guid ExpectedDeviceAssignmentUid,
    [property: JsonPropertyName("expectedAssignmentGeneration")] long ExpectedAssignmentGeneration,
    [property: JsonPropertyName("expectedStationBindingGeneration")] long ExpectedStationBindingGeneration,
    [property: JsonPropertyName("receiptUid")] Guid ReceiptUid,
    [property: JsonPropertyName("acknowledgedAtUtc")] DateTime AcknowledgedAtUtc,
    [property: JsonPropertyName("errorCode")] string? ErrorCode = null,
    [property: JsonPropertyName("errorDetails")] string? ErrorDetails = null,
    [property: JsonPropertyName("freezeEventWatermark")] long? FreezeEventWatermark = null,
    [property: JsonPropertyName("finalSyncReceipt")] LifecycleFinalSyncReceipt? FinalSyncReceipt = null);

/// <summary>
/// Idempotent is a flag separate from Accepted, and Status is a plain string rather than an enum.
/// </summary>
public sealed record LifecycleAcknowledgementResponse(
    [property: JsonPropertyName("accepted")] bool Accepted,
    [property: JsonPropertyName("idempotent")] bool Idempotent,
    [property: JsonPropertyName("status")] string Status);
