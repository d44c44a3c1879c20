/*
 * ECS component: target index, whether it is a barricade, and its position.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct TargetData : IComponentData
{
    public int TargetEntityIndex;
    public bool IsBarricade;
    public float3 TargetPosition;
}
