/*
 * Immutable record reporting a station's remote command status, with optional error text, result
 * metadata and capture time.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

public sealed record RemoteCommandStatusRequest(
    Guid StationUid,
    Guid CommandUid,
    string Status,
    string? ErrorMessage,
    string? ResultMetadata,
    DateTime? CapturedAtUtc);
