/*
 * Sends the device's signature over a challenge payload, with the ids used to request it.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

public sealed record DeviceProofRequest(
    Guid ChallengeId,
    Guid DeviceId,
    Guid CredentialId,
    Guid ClientInstanceId,
    byte[] Signature,
    Guid? SessionId = null)
{
    /// <summary>
    /// Replaces the record's generated text, so no member values appear.
    /// </summary>
    public override string ToString() => "DeviceProofRequest [proof redacted]";
}
