namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Requests a replay-resistant challenge for a device enrollment.
/// </summary>
/// <param name="GrantSecret">Grant secret returned in the onboarding grant.</param>
/// <param name="PublicKeySpki">Raw Ed25519 public-key bytes from the device keypair (not encoded strings).</param>
/// <param name="ClientInstanceId">Device-generated identifier for this enrollment request.</param>
public sealed record EnrollmentChallengeRequest(
    string GrantSecret,
    byte[] PublicKeySpki,
    Guid ClientInstanceId)
{
    /// <summary>
    /// Replaces the record's generated ToString so GrantSecret does not appear when this request is
    /// logged or formatted as text.
    /// </summary>
    public override string ToString() => "EnrollmentChallengeRequest [secret redacted]";
}
