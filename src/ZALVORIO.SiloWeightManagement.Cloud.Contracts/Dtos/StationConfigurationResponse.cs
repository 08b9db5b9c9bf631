/*
 * Immutable station configuration with its scale list; ActiveDeployment is null whenever the
 * constructor call leaves it out.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record StationConfigurationResponse(
    Guid StationUid,
    string Name,
    string? Location,
    IReadOnlyList<ScaleConfigurationItem> Scales,
    ActiveLoggerDeployment? ActiveDeployment = null);
