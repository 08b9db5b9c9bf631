/*
 * Immutable positional records with value equality that carry station placement, scale health and
 * live scale updates as plain data, with no validation.
 */
using System;
using ZALVORIO.SiloWeightManagement.Configuration.Whitelist;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Dtos;

/// <summary>
/// UnitId is nullable, so a placement can exist without a unit.
/// </summary>
public sealed record CanonicalStationPlacement(
    int StationId,
    Guid StationUid,
    CanonicalOwnershipDescriptorState State,
    int? UnitId,
    string WarningCode,
    bool LegacyProjectionVisible);

public sealed record ScaleHealthSummary(
    int LocalScaleId,
    bool ReceivingValidReadings,
    DateTime? LastPhysicalReadingAtUtc,
    string ConnectionState,
    string PortStatus);

/// <summary>
/// WeightKg and IsStable are nullable, so an update can carry scale details and connection status
/// without a reading.
/// </summary>
public sealed record ScaleLiveUpdateRequest(
    Guid StationUid,
    int LocalScaleId,
    string Name,
    string Location,
    string MaterialName,
    decimal CapacityKg,
    decimal? WeightKg,
    bool? IsStable,
    string ConnectionState,
    string PortStatus,
    string PortName,
    DateTime TimestampUtc);
