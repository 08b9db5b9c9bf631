namespace ZALVORIO.SiloWeightManagement.Client.Services;

/// <summary>Fill of a group of silos, weighted by capacity; partial when some silos could not be counted.</summary>
public sealed record WeightedFillResult(
    decimal TotalWeightKg,
    decimal TotalCapacityKg,
    decimal? FillPercent,
    int CalculatedSiloCount,
    int TotalSiloCount,
    bool IsPartial);
