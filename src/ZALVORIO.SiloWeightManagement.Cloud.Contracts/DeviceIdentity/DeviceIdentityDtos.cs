namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Device enrollment request carrying the station's public key as X.509
/// SubjectPublicKeyInfo (DER-encoded).
/// </summary>
public sealed record DeviceEnrollmentRequest(
    int Version,
    Guid RequestId,
    byte[] PublicKeySpki);
