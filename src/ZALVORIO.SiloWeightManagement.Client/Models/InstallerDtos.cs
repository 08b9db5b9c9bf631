/*
 * Carries an installer's numeric id, name and whether it is active.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record InstallerInfo(
    int Id,
    string Name,
    bool IsActive);
