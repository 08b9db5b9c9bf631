namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>
/// Returns the device identity, current credential state, and any
/// binding facts the device is allowed to retain locally.
/// </summary>
/// <param name="DeviceId">Identifier of the enrolled device.</param>
/// <param name="CredentialId">Current device credential identifier.</param>
/// <param name="BindingId">Station binding identifier, if any.</param>
/// <param name="StationId">Station bound to this device once enrolled.</param>
public sealed record DeviceEnrollmentResponse(
    Guid DeviceId,
    Guid CredentialId,
    Guid? BindingId,
    int? StationId);
