/*
 * Returns a session's access token with its UTC expiry.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

public sealed record DeviceTokenResponse(
    Guid SessionId,
    string AccessToken,
    DateTime ExpiresAtUtc)
{
    /// <summary>
    /// Keeps the access token out of string output.
    /// </summary>
    public override string ToString() => "DeviceTokenResponse [token redacted]";
}
