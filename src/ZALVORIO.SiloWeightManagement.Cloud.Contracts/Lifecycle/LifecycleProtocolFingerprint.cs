/*
 * Builds deterministic, uppercase hex SHA-256 fingerprints for lifecycle steps, acknowledgements,
 * final-sync receipts and requests. Each public method passes a fixed tag such as "step" or "ack"
 * and then its fields in a fixed order to one shared encoder. The encoder turns every value into
 * canonical text and length-prefixes it before hashing. The acknowledgement hash includes the
 * receipt's stored Fingerprint, so that value must be set before the acknowledgement is hashed.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Produces deterministic SHA-256 fingerprints for lifecycle transition content.
/// </summary>
public static class LifecycleProtocolFingerprint
{
    /// <summary>
    /// Adds no domain tag, so callers must supply their own leading value to keep these hashes
    /// apart from the tagged ones.
    /// </summary>
    public static string HashValues(params object?[] values) => Hash(values);

    public static string ComputeStep(LifecycleDesiredStep step) => Hash(
        "step",
        step.PayloadVersion,
        step.TransitionUid,
        step.StepSequence,
        step.TransitionType,
        step.Action,
        step.ExpectedDeploymentUid,
        step.ExpectedDeploymentGeneration,
        step.ExpectedDeviceAssignmentUid,
        step.ExpectedAssignmentGeneration,
        step.ExpectedStationBindingGeneration,
        step.TargetDeploymentUid,
        step.TargetDeploymentGeneration,
        step.TargetDeviceAssignmentUid,
        step.TargetAssignmentGeneration,
        Utc(step.IssuedAtUtc),
        Utc(step.ExpiresAtUtc));

    public static string ComputeAcknowledgement(LifecycleAcknowledgementRequest ack) => Hash(
        "ack",
        ack.TransitionUid,
        ack.StepSequence,
        ack.Action,
        ack.Outcome,
        Clean(ack.DurableLocalState),
        Clean(ack.StepFingerprint),
        ack.ExpectedDeploymentUid,
        ack.ExpectedDeploymentGeneration,
        ack.ExpectedDeviceAssignmentUid,
        ack.ExpectedAssignmentGeneration,
        ack.ExpectedStationBindingGeneration,
        ack.ReceiptUid,
        Utc(ack.AcknowledgedAtUtc),
        Clean(ack.ErrorCode),
        Clean(ack.ErrorDetails),
        ack.FreezeEventWatermark,
        ack.FinalSyncReceipt?.Fingerprint);

    public static string ComputeFinalSyncReceipt(LifecycleFinalSyncReceipt receipt) => Hash(
        "final-sync",
        receipt.ReceiptUid,
        receipt.TransitionUid,
        receipt.DeploymentUid,
        receipt.DeploymentGeneration,
        receipt.DeviceAssignmentUid,
        receipt.AssignmentGeneration,
        receipt.FreezeEventWatermark,
        receipt.PendingJournalCount,
        receipt.PendingEventCount,
        Utc(receipt.CreatedAtUtc));

    public static string ComputeRequest(LifecycleRequestFingerprintInput request) => Hash(
        "request",
        Clean(request.TransitionType),
        request.InstallationUid,
        request.OldDeploymentUid,
        request.NewDeploymentUid,
        request.OldDeviceAssignmentUid,
        request.NewDeviceAssignmentUid,
        request.IsForced,
        Clean(request.Reason));

    private static string Hash(params object?[] values)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var value in values)
        {
            // DateTime and Enum are tested before IFormattable so they get UTC and name forms
            // rather than culture formatting. Null becomes "", so a null field and an empty string
            // hash alike.
            var text = value is bool b
                ? (b ? "1" : "0")
                : value is Guid guid
                    ? guid.ToString("D")
                    : value is DateTime date
                        ? Utc(date)!
                        : value is Enum enumValue
                            ? enumValue.ToString()
                            : value is IFormattable formattable
                                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                                : value?.ToString() ?? "";
            var bytes = Encoding.UTF8.GetBytes(text);
            // The length is written as four big-endian bytes on any host, so "ab","c" and "a","bc"
            // differ; "ab" feeds 00 00 00 02 61 62.
            hash.AppendData(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(bytes.Length)));
            hash.AppendData(bytes);
        }
        return Convert.ToHexString(hash.GetHashAndReset());
    }

    private static string? Utc(DateTime? value)
    {
        if (!value.HasValue)
            return null;

        // An Unspecified kind is taken to be UTC already, not local time; a Local value is
        // converted.
        var utc = value.Value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
            : value.Value.ToUniversalTime();
        // Drops ticks below one microsecond, e.g. a tick count ending 1237 becomes 1230, so values
        // differing only there hash alike.
        utc = new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerMicrosecond, DateTimeKind.Utc);
        return utc.ToString("O", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null, empty and whitespace-only text all become null, and surrounding spaces are trimmed, so
    /// " x " and "x" hash the same.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
