namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>Status strings of a remote command, as <see cref="RemoteCommandRules"/> moves them.</summary>
public static class RemoteCommandStatuses
{
    /// <summary>
    /// These are the exact status texts; changing a value changes what every user of these
    /// constants sends.
    /// </summary>
    public const string Pending = "Pending";
    public const string Accepted = "Accepted";
    public const string Running = "Running";
    public const string Succeeded = "Succeeded";
    public const string Failed = "Failed";
}
