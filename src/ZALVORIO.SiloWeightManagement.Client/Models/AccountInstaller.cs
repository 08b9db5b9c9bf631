/*
 * Immutable installer record; two instances are equal only when all four values match.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record AccountInstaller(
    int Id,
    Guid InstallerUid,
    string Name,
    bool IsActive);
