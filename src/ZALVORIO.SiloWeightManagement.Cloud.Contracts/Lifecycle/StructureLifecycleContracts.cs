using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>Scope of a structure-wide lifecycle command.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum StructureScope
{
    /// <summary>
    /// Written to JSON as the member name, so a rename changes the wire value.
    /// </summary>
    Grain,
    Seed
}

/// <summary>The terminal state requested for every active logger in a scope.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum StructureDisposition
{
    /// <summary>
    /// Written to JSON as the member name, so a rename changes the wire value.
    /// </summary>
    Activated,
    Deactivated
}

/// <summary>Cloud-side progress for a durable structure lifecycle operation.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum StructureOperationStage
{
    /// <summary>
    /// Serialized by name through JsonStringEnumConverter, so renaming a member changes the JSON
    /// value clients poll for, while reordering members leaves the JSON unchanged.
    /// </summary>
    Queued,
    WaitingForAgents,
    ApplyingCloud,
    ActivatingAgents,
    CleaningUp,
    Completed,
    Failed,
    Blocked
}

/// <summary>Per-station retry state for structure cleanup.</summary>
public sealed record StructureCleanupStatus(
    Guid StationUid,
    string StationSerial,
    Guid DeploymentUid,
    int AttemptCount,
    string Status,
    string? LastFailure,
    DateTime? LastCommandAtUtc,
    bool Online,
    bool PermanentlyUnavailable);

/// <summary>Cloud response for progress polling and success replay.</summary>
public sealed record StructureLifecycleOperationResponse(
    Guid OperationUid,
    StructureScope Scope,
    int TargetId,
    string TargetName,
    StructureDisposition Disposition,
    StructureOperationStage Stage,
    int CompletedLoggerCount,
    int TotalLoggerCount,
    int PendingLocalPurgeCount,
    string? ErrorCode,
    string? ErrorMessage,
    DateTime RequestedAtUtc,
    DateTime? CompletedAtUtc,
    IReadOnlyList<StructureCleanupStatus>? Cleanup = null);

/// <summary>Explicit retirement request for an unresponsive cleanup endpoint.</summary>
public sealed record RetireStructureLoggerRequest(string Reason);
