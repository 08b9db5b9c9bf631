/*
 * Immutable record of a site with identifiers, descriptive and photo fields, and its silos and
 * stations; record equality compares those lists by reference, not by contents.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record AccountSite(
    int Id,
    Guid SiteUid,
    string Name,
    string Location,
    string Description,
    bool IsActive,
    bool HasPhoto,
    long PhotoVersion,
    int DefaultPhotoIndex,
    List<AccountSilo> Silos,
    List<AccountStation> Stations);
