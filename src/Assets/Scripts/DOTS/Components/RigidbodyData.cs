/*
 * ECS component holding one entity's velocity as a float3.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct RigidbodyData : IComponentData
{
    public float3 Velocity;
}
