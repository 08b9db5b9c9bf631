/*
 * Declares the data shapes passed around a logger maintenance lifecycle: a request fingerprint
 * input, a scale binding confirmation result, and an activation request with its response.
 * LoggerMaintenanceBaselineFingerprint builds an ordered, normalized value array from one baseline
 * scale reading and hands it to LifecycleProtocolFingerprint.HashValues, returning that string.
 */
using System;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

public sealed record LifecycleRequestFingerprintInput(
    string TransitionType,
    Guid InstallationUid,
    Guid? OldDeploymentUid,
    Guid? NewDeploymentUid,
    Guid? OldDeviceAssignmentUid,
    Guid? NewDeviceAssignmentUid,
    bool IsForced,
    string? Reason);

public sealed record LoggerMaintenanceBindingConfirmationResponse(
    Guid TransitionUid,
    Guid DeploymentScaleBindingUid,
    bool Accepted,
    bool Idempotent,
    int ConfirmedScaleCount,
    int RequiredScaleCount,
    bool ActivationAllowed);

public sealed record LoggerMaintenanceActivationRequest(
    Guid TargetStationUid,
    long ExpectedOwnershipRevision,
    Guid DeploymentUid,
    long DeploymentGeneration,
    Guid AssignmentUid,
    long AssignmentGeneration);

public sealed record LoggerMaintenanceActivationResponse(
    Guid TransitionUid,
    Guid DeploymentUid,
    Guid AssignmentUid,
    long CanonicalOwnershipRevision,
    bool Activated,
    bool Idempotent,
    LoggerMaintenanceStage Stage);

public static class LoggerMaintenanceBaselineFingerprint
{
    public static string Compute(
        Guid transitionUid,
        Guid deploymentUid,
        Guid assignmentUid,
        long assignmentGeneration,
        Guid bindingUid,
        long bindingGeneration,
        int localScaleId,
        string hardwareFingerprint,
        string protocol,
        decimal weightKg,
        DateTime observedAtUtc,
        bool stable,
        bool overload)
    {
        // The fixed tag leads the array, and element order is part of the input, so reordering
        // changes the result.
        return LifecycleProtocolFingerprint.HashValues(new object[]
        {
            "maintenance-baseline-v1",
            transitionUid,
            deploymentUid,
            assignmentUid,
            assignmentGeneration,
            bindingUid,
            bindingGeneration,
            localScaleId,
            hardwareFingerprint.Trim(),
            protocol.Trim(),
            weightKg,
            observedAtUtc.ToUniversalTime(),
            stable,
            overload
        });
    }
}
