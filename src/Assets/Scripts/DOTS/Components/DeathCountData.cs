/*
 * ECS component carrying one per-entity flag, DeathCounted.
 */
using Unity.Entities;

public struct DeathCountData : IComponentData
{
    public bool DeathCounted;
}
