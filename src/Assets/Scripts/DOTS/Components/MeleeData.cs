/*
 * ECS component with the last attack time and remaining damage.
 */
using Unity.Entities;

public struct MeleeData : IComponentData
{
    public float LastTimeAttacked;
    public int DamageLeft;
}
