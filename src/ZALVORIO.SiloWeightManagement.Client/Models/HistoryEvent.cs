/*
 * Immutable record for one recorded scale event, with computed properties for display text and net
 * weight movement.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record HistoryEvent(
    long Id,
    Guid EventUid,
    string? Customer,
    string? Region,
    string? Site,
    string? SiteLocation,
    string? Station,
    Guid StationUid,
    string? StationSerial,
    int ScaleId,
    int CloudScaleId,
    string? ScaleName,
    string? ScaleLocation,
    string? MaterialName,
    decimal CapacityKg,
    int? SiloId,
    string? SiloName,
    string EventType,
    DateTime StartedAtUtc,
    DateTime? EndedAtUtc,
    decimal? StartWeightKg,
    decimal? EndWeightKg,
    decimal? ChangeKg,
    bool IsDataComplete,
    string? Details,
    DateTime CreatedAtUtc)
{
    public string AssetName => ScaleName ?? $"Silo {ScaleId}";
    /// <summary>
    /// Three-section format gives an explicit sign. For example, 12.5 shows "+12.5 kg", -3 shows
    /// "-3 kg", zero shows "0 kg" and a null change shows a dash.
    /// </summary>
    public string ChangeText => ChangeKg is { } x ? $"{x:+0.##;-0.##;0} kg" : "—";
    public bool IsPhysicalMovement => string.Equals(EventType, "Consumption", StringComparison.OrdinalIgnoreCase) || string.Equals(EventType, "Filling", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Only Consumption or Filling events, matched case-insensitively, contribute weight. Other
    /// event types and a null ChangeKg yield 0, so summing this property counts only physical
    /// movements.
    /// </summary>
    public decimal PhysicalChangeKg => IsPhysicalMovement ? ChangeKg ?? 0m : 0m;
    public DateTime StartedAtLocal => StartedAtUtc.ToLocalTime();
}
