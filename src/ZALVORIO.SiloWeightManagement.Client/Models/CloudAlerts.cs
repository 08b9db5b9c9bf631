/*
 * Immutable client-side records for cloud alerts, plus a paged history response that wraps a list
 * of those alerts with paging counts.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

/// <summary>
/// Records compare by value, so two alerts with equal fields are equal even when they are separate
/// instances.
/// </summary>
public sealed record CloudAlert(
    Guid AlertUid,
    string AlertType,
    string Severity,
    string Title,
    string Message,
    string Status,
    bool IsDismissedByCurrentUser,
    DateTime? DismissedAtUtc,
    DateTime StartedAtUtc,
    DateTime? ResolvedAtUtc,
    DateTime? LastObservedAtUtc,
    decimal? TriggerPercent,
    int? CustomerId,
    int PlantId,
    int? UnitId,
    int? SiloId,
    Guid StationUid,
    string Station,
    string StationSerial,
    string Scale,
    string Silo,
    string Unit,
    string Plant,
    string Customer);

/// <summary>
/// Total and Pages are stored as given; nothing here computes them from Items.
/// </summary>
public sealed record CloudAlertHistoryResponse(
    int Page,
    int PageSize,
    int Total,
    int Pages,
    List<CloudAlert> Items);
