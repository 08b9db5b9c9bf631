/*
 * Records exchanged over a station's legacy migration: publishing a public key, requesting a
 * challenge, completing with a signature, and listing requests for administrators.
 */
using System;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Carries the station's public key as SPKI-encoded bytes, with a RequestId and a Version number.
/// </summary>
public sealed record PublishLegacyMigrationRequest(
    int Version,
    Guid RequestId,
    Guid StationUid,
    byte[] PublicKeySpki);

/// <summary>
/// The fingerprint is raw bytes here but a string in the admin item; Status is a plain string.
/// </summary>
public sealed record LegacyMigrationRequestResponse(
    Guid MigrationRequestId,
    int StationId,
    Guid StationUid,
    byte[] PublicKeyFingerprint,
    string Status,
    DateTime RequestedAtUtc,
    DateTime ExpiresAtUtc);

public sealed record LegacyMigrationChallengeRequest(
    Guid StationUid,
    byte[] PublicKeySpki,
    Guid ClientInstanceId);

/// <summary>
/// Repeats the station, key and client instance fields of the challenge request, adding the
/// ChallengeId and a Signature.
/// </summary>
public sealed record CompleteLegacyMigrationRequest(
    Guid ChallengeId,
    Guid StationUid,
    byte[] PublicKeySpki,
    byte[] Signature,
    Guid ClientInstanceId);

// Admin-facing data.
public sealed record LegacyMigrationAdminItem(
    Guid MigrationRequestId,
    int StationId,
    Guid StationUid,
    string? StationSerial,
    string? StationName,
    string PublicKeyFingerprint,
    string Status,
    DateTime RequestedAtUtc,
    DateTime ExpiresAtUtc,
    DateTime? ApprovedAtUtc,
    string? DeviceSecurityMode);
