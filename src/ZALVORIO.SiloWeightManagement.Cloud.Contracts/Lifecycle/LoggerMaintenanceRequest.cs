/*
 * Request for one logger maintenance operation, checked against an expected ownership revision.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

/// <summary>
/// Only Operation and ExpectedOwnershipRevision are required; availability defaults to Available,
/// and every other argument defaults to null.
/// </summary>
public sealed record LoggerMaintenanceRequest(
    LoggerMaintenanceOperation Operation,
    long ExpectedOwnershipRevision,
    OldLoggerAvailability OldLoggerAvailability = OldLoggerAvailability.Available,
    LoggerReplacementMode? ReplacementMode = null,
    string? NewLoggerSerial = null,
    string? Reason = null);
