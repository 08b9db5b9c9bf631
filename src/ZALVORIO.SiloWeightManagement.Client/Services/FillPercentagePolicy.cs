/*
 * Computes silo fill percentages clamped to 0–100, both per silo and as a capacity-weighted total
 * that skips silos with no weight or no positive capacity.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Services;

public static class FillPercentagePolicy
{
    public static decimal? Calculate(decimal? weightKg, decimal capacityKg)
    {
        if (weightKg is null || capacityKg <= 0) return null;
        // For example, 1500 kg in a 1000 kg silo gives 150, which is clamped to 100.
        return Math.Clamp(weightKg.Value / capacityKg * 100m, 0m, 100m);
    }

    public static WeightedFillResult Aggregate(IEnumerable<(decimal? WeightKg, decimal CapacityKg)> silos)
    {
        var allSilos = silos.ToList();
        var calculated = allSilos.Where(x => x.WeightKg is not null && x.CapacityKg > 0).ToList();
        var totalWeight = calculated.Sum(x => x.WeightKg!.Value);
        var totalCapacity = calculated.Sum(x => x.CapacityKg);
        // The percentage is total weight over total capacity, not a mean of per-silo percentages.
        // The last flag is true when any silo was skipped.
        return new(totalWeight,totalCapacity,totalCapacity > 0 ? Math.Clamp(totalWeight / totalCapacity * 100m,0m,100m) : null,calculated.Count,allSilos.Count,calculated.Count != allSilos.Count);
    }
}
