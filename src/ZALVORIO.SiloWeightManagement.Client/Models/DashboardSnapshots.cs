/*
 * Immutable records that feed a dashboard: a flat per-scale row combining station, silo and live
 * weight data, with computed display values, and an account structure grouping installer, customer
 * and regions.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record DashboardScale(
    string Customer,
    int RegionId,
    string Region,
    string Site,
    int SiteId,
    string SiteLocation,
    string Station,
    Guid StationUid,
    string StationSerial,
    bool StationOnline,
    DateTime? StationLastSeenAtUtc,
    int ScaleId,
    int CloudScaleId,
    string? Name,
    string? Location,
    string? MaterialName,
    decimal CapacityKg,
    int? SiloId,
    Guid? SiloUid,
    string? SiloName,
    string? SiloMaterialName,
    decimal? SiloCapacityKg,
    string? SiloLocation,
    decimal? CurrentWeightKg,
    bool? IsStable,
    string ConnectionState,
    string? PortStatus,
    string? PortName,
    DateTime? LastLiveAtUtc,
    int? CustomerId = null)
{
    public string EffectiveName => Name ?? $"Silo {ScaleId}";
    public string EffectiveMaterial => SiloMaterialName ?? MaterialName ?? "—";
    public decimal EffectiveCapacityKg => SiloCapacityKg ?? CapacityKg;
    /// <summary>
    /// Silo capacity takes precedence over scale capacity; for example, 750 kg against 500 kg gives
    /// 150, which is clamped to 100, while a null weight or non-positive capacity yields 0.
    /// </summary>
    public decimal FillPercent => CurrentWeightKg is decimal weight && EffectiveCapacityKg > 0
        ? Math.Clamp(weight / EffectiveCapacityKg * 100m, 0, 100)
        : 0;
    /// <summary>
    /// Blank parts are dropped, so a missing site leaves no dangling separator.
    /// </summary>
    public string RegionSite => string.Join(" • ", new[] { Region, Site }.Where(x => !string.IsNullOrWhiteSpace(x)));
}

public sealed record AccountStructure(
    AccountInstaller Installer,
    AccountCustomer Customer,
    List<AccountRegion> Regions,
    List<AccountStation>? ReviewRequiredStations = null);
