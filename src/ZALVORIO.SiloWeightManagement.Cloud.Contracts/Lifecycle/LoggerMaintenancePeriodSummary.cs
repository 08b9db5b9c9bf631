/*
 * Holds one summary as an immutable positional record, and two instances are equal when every
 * field matches.
 */
using System;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// The start time, end time and source station id can be null.
/// </summary>
public sealed record LoggerMaintenancePeriodSummary(
    Guid InstallationUid,
    Guid DeploymentUid,
    long DeploymentGeneration,
    int UnitId,
    Guid UnitUid,
    string Status,
    DateTime? StartedAtUtc,
    DateTime? EndedAtUtc,
    Guid? SourceStationUid,
    string SourceStationSerial,
    bool IsCurrent);
