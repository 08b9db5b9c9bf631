/*
 * Immutable response holding a UTC time window and its activity rows.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record TodayActivityResponse(
    DateTime FromUtc,
    DateTime ToUtc,
    List<TodayActivityRow> Rows);

/// <summary>
/// Each row identifies a plant, unit and silo, with consumption and filling in kilograms.
/// </summary>
public sealed record TodayActivityRow(
    int PlantId,
    int UnitId,
    int SiloId,
    decimal ConsumptionKg,
    decimal FillingKg);
