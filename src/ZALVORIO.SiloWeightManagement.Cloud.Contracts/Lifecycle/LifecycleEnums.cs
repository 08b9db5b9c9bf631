using System.Text.Json.Serialization;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>What a lifecycle step asks the logger to do.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LifecycleDesiredStepAction
{
    /// <summary>
    /// Action names are hashed through Enum.ToString in ComputeStep, so renaming one changes every
    /// step fingerprint.
    /// </summary>
    Freeze,
    FinalSync,
    Seal,
    Activate
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LifecycleAcknowledgementOutcome
{
    /// <summary>
    /// Outcome names are hashed into acknowledgement fingerprints; renaming one changes them.
    /// </summary>
    Succeeded,
    Failed
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LoggerMaintenanceOperation
{
    Replace,
    Repair
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LoggerReplacementMode
{
    NewStation,
    SameStation
}

/// <summary>Cloud-side progress of a logger maintenance transition.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LoggerMaintenanceStage
{
    Requested,
    AwaitingFinalSync,
    AwaitingScaleBinding,
    ReadyForActivation,
    Completed,
    Cancelled,
    Failed
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OldLoggerAvailability
{
    Available,
    Unavailable
}

/// <summary>Kind of structure object captured in a <see cref="StructureStateSnapshot"/> (Unit/Silo/Logger).</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum StructureSnapshotObjectType
{
    Unit,
    Silo,
    Logger
}
