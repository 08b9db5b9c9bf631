/*
 * The server's one-time challenge: an id, payload bytes to sign, and UTC expiry.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

public sealed record DeviceChallengeResponse(
    Guid ChallengeId,
    byte[] Payload,
    DateTime ExpiresAtUtc);
