/*
 * Immutable customer summary that adds plant, unit, logger and silo counts and an ownership-type
 * string.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record InstallerCustomerSummary(
    int Id,
    Guid CustomerUid,
    string Name,
    bool IsActive,
    int PlantCount,
    int UnitCount,
    int LoggerCount,
    int SiloCount,
    string OwnershipType);
