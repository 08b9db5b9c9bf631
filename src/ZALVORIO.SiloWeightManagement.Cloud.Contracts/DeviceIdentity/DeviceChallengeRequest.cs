namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Desktop asks the server for a one-time challenge to sign with its
/// device key. This request never contains a private key.
/// </summary>
public sealed record DeviceChallengeRequest(
    Guid DeviceId,
    Guid CredentialId,
    Guid ClientInstanceId,
    Guid? SessionId = null);
