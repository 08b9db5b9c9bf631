/*
 * Returns a lifecycle poll's result: a desired step, or null with an optional reason.
 */
namespace ZALVORIO.SiloWeightManagement.Cloud.Contracts.Lifecycle;
public sealed record LifecyclePollResponse(LifecycleDesiredStep? Step, string? NoWorkReason = null);
