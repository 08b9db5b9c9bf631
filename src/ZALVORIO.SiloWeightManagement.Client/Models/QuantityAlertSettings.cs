/*
 * Holds quantity alert thresholds in two immutable records: one with identity, override and source
 * details, and one shaped as a request.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

/// <summary>
/// Record equality compares every field, so two instances with the same values are equal.
/// </summary>
public sealed record QuantityAlertSettings(
    int Id,
    bool HasExplicitOverride,
    bool UseParentDefaults,
    bool UseUnitDefaults,
    bool LowLevelWarningEnabled,
    decimal LowLevelWarningPercent,
    bool CriticalLowLevelEnabled,
    decimal CriticalLowLevelPercent,
    bool RepeatReminderEnabled,
    int RepeatReminderIntervalMinutes,
    string Source);

/// <summary>
/// Lacks Id, Source and the override and parent-default flags, but adds ApplyToDescendants.
/// </summary>
public sealed record QuantityAlertSettingsRequest(
    bool LowLevelWarningEnabled,
    decimal LowLevelWarningPercent,
    bool CriticalLowLevelEnabled,
    decimal CriticalLowLevelPercent,
    bool UseUnitDefaults,
    bool RepeatReminderEnabled,
    int RepeatReminderIntervalMinutes,
    bool ApplyToDescendants);
