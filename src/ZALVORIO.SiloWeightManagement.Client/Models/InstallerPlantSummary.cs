/*
 * Immutable plant summary pairing a region Guid with a name and a location string.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record InstallerPlantSummary(
    int Id,
    Guid RegionUid,
    string Name,
    string Location);
