/*
 * Identifies a device session with its credential, station binding and binding generation.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

public sealed record DeviceSessionInfo(
    Guid SessionId,
    Guid DeviceId,
    Guid CredentialId,
    Guid BindingId,
    int StationId,
    long BindingGeneration);
