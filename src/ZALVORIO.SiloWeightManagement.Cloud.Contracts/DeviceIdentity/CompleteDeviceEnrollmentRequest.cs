namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Completes the enrollment request after the device proves possession of its
/// device private key and presents the grant onboarding secret.
/// </summary>
/// <param name="ChallengeId">Identifier of the challenge being completed.</param>
/// <param name="GrantSecret">Grant secret that authorized this enrollment request.</param>
/// <param name="PublicKeySpki">Canonical raw Ed25519 public-key bytes that signed the transcript.</param>
/// <param name="Signature">Ed25519 signature over the enrollment challenge transcript.</param>
/// <param name="ClientInstanceId">Device-generated identifier for this enrollment request.</param>
public sealed record CompleteDeviceEnrollmentRequest(
    Guid ChallengeId,
    string GrantSecret,
    byte[] PublicKeySpki,
    byte[] Signature,
    Guid ClientInstanceId)
{
    /// <summary>
    /// Replaces the record's generated ToString, which would print every positional member,
    /// including GrantSecret in plain text, whenever this request is logged, interpolated or shown
    /// in exception text.
    /// </summary>
    public override string ToString() => "CompleteDeviceEnrollmentRequest [proof redacted]";
}
