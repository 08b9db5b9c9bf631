/*
 * Immutable result holding two scale identifiers, the scale name and the silo name.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record CreatedSiloResult(
    int ScaleId,
    int LocalScaleId,
    string ScaleName,
    string SiloName);
