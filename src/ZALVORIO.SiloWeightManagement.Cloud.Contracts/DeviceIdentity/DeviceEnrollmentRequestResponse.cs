namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Holds enrollment confirmation details so the device can review the
/// canonical public key fingerprint before completing identity enrollment.
/// </summary>
/// <param name="Version">Contract version number.</param>
/// <param name="RequestId">Unique request identifier so the device can correlate and deduplicate retries.</param>
/// <param name="CanonicalPublicKeySpki">Canonical SubjectPublicKeyInfo bytes for the Ed25519 public key under enrollment.</param>
/// <param name="PublicKeyFingerprint">SHA-256 fingerprint of the canonical Ed25519 public key SPKI.</param>
public sealed record DeviceEnrollmentRequestResponse(
    int Version,
    Guid RequestId,
    byte[] CanonicalPublicKeySpki,
    byte[] PublicKeyFingerprint);
