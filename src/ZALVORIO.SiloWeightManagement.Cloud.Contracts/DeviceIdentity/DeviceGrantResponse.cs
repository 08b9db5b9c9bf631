namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Returns the issued onboarding grant material directly from the trusted API.
/// </summary>
/// <param name="GrantId">The grant's unique identifier.</param>
/// <param name="Secret">The secret that must be delivered to the device.</param>
/// <param name="ExpiresAtUtc">The UTC expiration time.</param>
/// <param name="PublicKeyFingerprint">SHA-256 fingerprint of the canonical public key the grant is bound to.</param>
public sealed record DeviceGrantResponse(
    Guid GrantId,
    string Secret,
    DateTime ExpiresAtUtc,
    byte[] PublicKeyFingerprint)
{
    /// <summary>
    /// Replaces the record's generated ToString, which would print Secret in plain text wherever
    /// this response is logged or interpolated.
    /// </summary>
    public override string ToString() => "DeviceGrantResponse [secret redacted]";
}
