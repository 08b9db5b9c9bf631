/*
 * Immutable records describe a structure lifecycle action: a preview reporting counts, retention
 * cutoff and affected loggers and units, and a start request carrying a password, a reason and
 * per-logger availability.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// LifecycleFingerprint defaults to null when a caller omits it.
/// </summary>
public sealed record StructureLifecyclePreviewResponse(
    StructureScope Scope,
    int TargetId,
    string TargetName,
    StructureDisposition Disposition,
    bool RequiresPassword,
    int UnitCount,
    int SiloCount,
    int LoggerCount,
    long EventCount,
    DateTime? OldestEventAtUtc,
    DateTime RetentionCutoffUtc,
    IReadOnlyList<StructureLoggerImpact> Loggers,
    IReadOnlyList<int> AffectedUnitIds,
    string? LifecycleFingerprint = null);

public sealed record StructureLoggerAvailability(Guid StationUid, bool Available);

/// <summary>
/// Password and Reason are nullable, and each availability entry pairs a station Guid with its
/// flag.
/// </summary>
public sealed record StartStructureLifecycleRequest(
    string? Password,
    string? Reason,
    IReadOnlyList<StructureLoggerAvailability> LoggerAvailability);
