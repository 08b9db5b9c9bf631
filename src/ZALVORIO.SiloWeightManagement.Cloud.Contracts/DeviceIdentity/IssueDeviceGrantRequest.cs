namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Requests a device onboarding grant directly from the trusted API.
/// </summary>
/// <param name="Version">Contract version number.</param>
/// <param name="RequestId">Unique request identifier so the device can correlate and deduplicate retries.</param>
/// <param name="PublicKeySpki">Canonical Ed25519 public key bytes for the device requesting grant issuance.</param>
/// <param name="Purpose">The device purpose the grant authorizes.</param>
/// <param name="TargetStationId">Optional station identifier the grant targets.</param>
public sealed record IssueDeviceGrantRequest(
    int Version,
    Guid RequestId,
    byte[] PublicKeySpki,
    EnrollmentPurpose Purpose,
    int? TargetStationId);
