/*
 * Immutable record of a region with identifiers, descriptive and photo fields, access flags, an
 * optional customer and its sites; CanManageInstallerSharing defaults to false when not passed.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record AccountRegion(
    int Id,
    Guid RegionUid,
    string Name,
    string Location,
    string Description,
    bool IsActive,
    bool HasPhoto,
    long PhotoVersion,
    int DefaultPhotoIndex,
    string AccessLevel,
    bool CanManageAssets,
    bool CanManageAccess,
    int? CustomerId,
    string? CustomerName,
    List<AccountSite> Sites,
    bool CanManageInstallerSharing = false);
