/*
 * Describes a station and its scales for preview, a request pairing a station serial and site with
 * selected scale ids, and a result carrying the station, site, name and created silo entries.
 */
using System;
using System.Collections.Generic;

namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record StationPreview(
    Guid StationUid,
    string StationSerial,
    bool Online,
    DateTime? LastSeenAtUtc,
    List<StationPreviewScale> Scales);

public sealed record StationPreviewScale(
    int CloudScaleId,
    int LocalScaleId,
    string Name,
    string? Location,
    string? MaterialName,
    decimal CapacityKg,
    string? ConnectionState,
    string? PortName)
{
    /// <summary>
    /// Example: a null material, capacity 12500 and a blank location give "— • 12,500 kg", with N0
    /// grouping taken from the current culture.
    /// </summary>
    public string Summary
        => $"{MaterialName ?? "—"} • {CapacityKg:N0} kg{(string.IsNullOrWhiteSpace(Location) ? "" : " • " + Location)}";
}

public sealed record ClaimStationCloudRequest(
    string StationSerial,
    int SiteId,
    IReadOnlyList<int> SelectedScaleIds);

public sealed record ClaimStationResult(
    Guid StationUid,
    string StationSerial,
    int SiteId,
    string Name,
    List<CreatedSiloResult> CreatedSilos);
