/*
 * Immutable customer record; equality compares all four values, including the id.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record AccountCustomer(
    int Id,
    Guid CustomerUid,
    string Name,
    bool IsActive);
