/*
 * Carries the station ownership descriptor returned in a heartbeat response and checks it.
 * Fingerprint joins every descriptor field except DescriptorFingerprint and GeneratedAtUtc as
 * length-prefixed invariant-culture text and hashes the result with SHA-256 into uppercase hex.
 * Validate recomputes that hash, compares it with the carried fingerprint, then applies the rules
 * for each state. It returns an error code or null.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ZALVORIO.SiloWeightManagement.Configuration.Whitelist;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record CanonicalOwnershipDescriptor(
    CanonicalOwnershipDescriptorState State,
    long OwnershipRevision,
    string DescriptorFingerprint,
    DateTime GeneratedAtUtc,
    Guid StationUid,
    Guid? InstallationUid,
    Guid? DeploymentUid,
    long? DeploymentGeneration,
    Guid? DeviceAssignmentUid,
    long? DeviceAssignmentGeneration,
    bool? VerifiedLegacy,
    LegacyHistoricalDisposition? LegacyHistoryDisposition,
    int? CustomerId,
    string? CustomerName,
    int? PlantId,
    string? PlantName,
    int? UnitId,
    string? UnitName,
    int? InstallerId,
    Guid? TransitionUid = null,
    string? TransitionType = null,
    string? TransitionState = null);

public sealed record HeartbeatResponse(CanonicalOwnershipDescriptor? CanonicalOwnership);

public static class CanonicalOwnershipDescriptorIntegrity
{
    /// <summary>
    /// Fields are appended in a fixed order, so reordering, adding or removing one changes every
    /// fingerprint produced. The hex result is uppercase, and Validate compares it ordinally, so
    /// case matters.
    /// </summary>
    public static string Fingerprint(CanonicalOwnershipDescriptor value)
    {
        var builder = new StringBuilder();
        Append(value.State, builder);
        Append(value.OwnershipRevision, builder);
        Append(value.StationUid, builder);
        Append(value.InstallationUid, builder);
        Append(value.DeploymentUid, builder);
        Append(value.DeploymentGeneration, builder);
        Append(value.DeviceAssignmentUid, builder);
        Append(value.DeviceAssignmentGeneration, builder);
        Append(value.VerifiedLegacy, builder);
        Append(value.LegacyHistoryDisposition, builder);
        Append(value.CustomerId, builder);
        Append(value.CustomerName, builder);
        Append(value.PlantId, builder);
        Append(value.PlantName, builder);
        Append(value.UnitId, builder);
        Append(value.UnitName, builder);
        Append(value.InstallerId, builder);
        Append(value.TransitionUid, builder);
        Append(value.TransitionType, builder);
        Append(value.TransitionState, builder);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    /// <summary>
    /// The checks run in order and the first failure is returned, so a descriptor with a bad
    /// fingerprint reports that error even if its ownership fields are also incomplete.
    /// </summary>
    public static string? Validate(
        CanonicalOwnershipDescriptor value,
        Guid expectedStationUid)
    {
        if (value.StationUid != expectedStationUid) return "station_identity_mismatch";
        if (value.OwnershipRevision < 0) return "invalid_ownership_revision";
        if (!string.Equals(value.DescriptorFingerprint, Fingerprint(value), StringComparison.Ordinal))
            return "invalid_descriptor_fingerprint";
        // Only identifiers count here. Names are checked separately below.
        var hasOwnership = value.InstallationUid.HasValue || value.DeploymentUid.HasValue ||
            value.DeviceAssignmentUid.HasValue || value.CustomerId.HasValue || value.PlantId.HasValue || value.UnitId.HasValue;
        // && binds tighter than ||, so this branch covers Assigned always, and
        // TransitionInProgress only when it carries at least one ownership identifier. CustomerId,
        // CustomerName and InstallerId are not required here.
        if (value.State == CanonicalOwnershipDescriptorState.Assigned
            || value.State == CanonicalOwnershipDescriptorState.TransitionInProgress && hasOwnership)
        {
            if (value.InstallationUid is null || value.InstallationUid == Guid.Empty || value.DeploymentUid is null || value.DeploymentUid == Guid.Empty ||
                value.DeviceAssignmentUid is null || value.DeviceAssignmentUid == Guid.Empty || value.DeploymentGeneration is null or <= 0 ||
                value.DeviceAssignmentGeneration is null or <= 0 || value.PlantId is null ||
                value.UnitId is null || string.IsNullOrWhiteSpace(value.PlantName) || string.IsNullOrWhiteSpace(value.UnitName))
            {
                return "incomplete_canonical_ownership";
            }
        }
        else if (value.State != CanonicalOwnershipDescriptorState.TransitionInProgress &&
                 (hasOwnership || value.CustomerName is not null || value.PlantName is not null || value.UnitName is not null))
        {
            return "noncanonical_state_contains_ownership";
        }
        if (value.State == CanonicalOwnershipDescriptorState.TransitionInProgress &&
            (value.TransitionUid is null || value.TransitionUid == Guid.Empty || string.IsNullOrWhiteSpace(value.TransitionType) ||
             string.IsNullOrWhiteSpace(value.TransitionState)))
        {
            return "incomplete_transition";
        }
        // A whitespace-only or empty TransitionType outside TransitionInProgress is still
        // rejected, because this check tests for null rather than blank.
        if (value.State != CanonicalOwnershipDescriptorState.TransitionInProgress &&
            (value.TransitionUid is not null || value.TransitionType is not null || value.TransitionState is not null))
        {
            return "unexpected_transition";
        }
        return null;
    }

    private static void Append(object? item, StringBuilder builder)
    {
        // Boxed nullables arrive as their underlying value. Guids and enums use invariant
        // formatting, bool uses ToString ("True"), and null becomes empty, so a null and an empty
        // name append the same "0:|".
        var value = item switch
        {
            null => string.Empty,
            DateTime timestamp => timestamp.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture) ?? string.Empty,
            _ => item.ToString() ?? string.Empty,
        };
        // The length prefix keeps field boundaries unambiguous: "ab" then "c" gives "2:ab|1:c|",
        // while "a" then "bc" gives "1:a|2:bc|", even when a value contains ':' or '|'.
        builder.Append(value.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(value).Append('|');
    }
}
