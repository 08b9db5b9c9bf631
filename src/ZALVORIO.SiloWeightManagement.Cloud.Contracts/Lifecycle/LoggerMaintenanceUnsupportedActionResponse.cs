/*
 * An immutable record that pairs a transition id and stage with a code and message.
 */
using System;

namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;

public sealed record LoggerMaintenanceUnsupportedActionResponse(
    Guid TransitionUid,
    string Code,
    string Message,
    LoggerMaintenanceStage Stage);
