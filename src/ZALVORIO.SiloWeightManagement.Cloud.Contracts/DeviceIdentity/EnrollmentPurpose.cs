using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.DeviceIdentity;

/// <summary>The device purpose an onboarding grant authorizes: a new station, or the station that <c>TargetStationId</c> names.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EnrollmentPurpose
{
    /// <summary>
    /// Serialized by member name through JsonStringEnumConverter, so renaming a member changes the
    /// wire value; reordering does not.
    /// </summary>
    NewStation,
    ExistingStation
}
