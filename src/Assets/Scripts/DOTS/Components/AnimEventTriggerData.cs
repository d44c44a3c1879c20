/*
 * ECS component carrying one per-entity flag, AttackHitTriggered.
 */
using Unity.Entities;

public struct AnimEventTriggerData : IComponentData
{
    public bool AttackHitTriggered;
}
