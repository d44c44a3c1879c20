/*
 * ECS component carrying one per-entity flag, TriggerAttack.
 */
using Unity.Entities;

public struct AnimTriggerData : IComponentData
{
    public bool TriggerAttack;
}
