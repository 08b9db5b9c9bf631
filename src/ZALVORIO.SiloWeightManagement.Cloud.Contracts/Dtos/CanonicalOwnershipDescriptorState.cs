using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Configuration.Whitelist;

/// <summary>Ownership state of a station in its canonical ownership descriptor.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum CanonicalOwnershipDescriptorState
{
    Unassigned,
    Assigned,
    /// <summary>
    /// TransitionInProgress may come with or without ownership fields; Validate checks them as
    /// complete only when any ownership id is present.
    /// </summary>
    TransitionInProgress
}
