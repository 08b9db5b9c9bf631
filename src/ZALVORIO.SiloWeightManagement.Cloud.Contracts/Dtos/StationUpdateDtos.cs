/*
 * Records for a station's pending update, which carries the package identity, size and payload
 * SHA-256, and for the status and progress the station reports back for an assignment.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>Cloud-native station update response.
/// <c>PayloadBytes</c> defaults to 0.</summary>
public sealed record StationPendingUpdateResponse(
    int AssignmentId,
    Guid DeploymentUid,
    Guid PackageUid,
    string Version,
    int Build,
    string Platform,
    long PackageSizeBytes,
    string PayloadSha256,
    long PayloadBytes = 0);

public sealed record StationUpdateStatusRequest(
    Guid StationUid,
    int AssignmentId,
    string Status,
    int ProgressPercent,
    string? ErrorMessage);
