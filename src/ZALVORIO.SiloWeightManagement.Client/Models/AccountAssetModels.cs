/*
 * Immutable records describe an account's silos, stations and scales; a station may carry its
 * scales, and a scale may name a silo.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record AccountSilo(
    int Id,
    Guid SiloUid,
    string Name,
    string MaterialName,
    decimal CapacityKg,
    string? Location,
    string? Description,
    bool IsActive,
    bool HasPhoto,
    long PhotoVersion,
    int AssignedScaleCount);

/// <summary>
/// Parameters from Scales onward have defaults, so a station built without them has a null scale
/// list and OwnershipState "CanonicallyLinked".
/// </summary>
public sealed record AccountStation(
    int Id,
    Guid StationUid,
    string? StationSerial,
    string Name,
    string? Location,
    string? MachineName,
    DateTime? LastSeenAtUtc,
    bool Online,
    List<AccountScale>? Scales = null,
    string? OwnershipState = "CanonicallyLinked",
    long OwnershipRevision = 0,
    string? OwnershipWarning = null,
    string? LegacyProjectionLabel = null,
    Guid? InstallationUid = null);

/// <summary>
/// SiloId and SiloName are nullable, so a scale can exist with no silo.
/// </summary>
public sealed record AccountScale(
    int Id,
    int LocalScaleId,
    string Name,
    string? Location,
    string MaterialName,
    decimal CapacityKg,
    string ConnectionState,
    string? PortStatus,
    string? PortName,
    int? SiloId,
    string? SiloName);
