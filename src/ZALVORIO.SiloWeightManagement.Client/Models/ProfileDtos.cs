/*
 * Holds a user profile: string id plus optional email, display name and language.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record ProfileResult(
    string Id,
    string? Email,
    string? DisplayName,
    string? PreferredLanguage);
