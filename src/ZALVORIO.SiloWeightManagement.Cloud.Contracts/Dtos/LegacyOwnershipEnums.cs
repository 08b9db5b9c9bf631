using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>Whether a deployment imports the station's legacy history on its first sync.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LegacyHistoryImportPolicy
{
    None,
    Import
}

/// <summary>What happens to the legacy events of a station whose ownership is approved.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LegacyHistoricalDisposition
{
    /// <summary>
    /// Names are the JSON values and feed the descriptor fingerprint, so renaming Import or
    /// Quarantine changes descriptor fingerprints.
    /// </summary>
    Import,
    Quarantine
}

/// <summary>Review state of a quarantined legacy ownership record.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LegacyOwnershipReviewState
{
    Pending,
    Approved,
    Rejected
}
