/*
 * Immutable response holding a UTC time window, an event count and the event list.
 */
namespace ZALVORIO.SiloWeightManagement.Client.Models;

public sealed record HistoryResponse(
    DateTime FromUtc,
    DateTime ToUtc,
    int Count,
    List<HistoryEvent> Events);
