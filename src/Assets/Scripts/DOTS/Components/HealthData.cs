/*
 * ECS component with current and start health, death time and direction.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct HealthData : IComponentData
{
    public int HealthValue;
    public int StartHealth;
    public float TimeOfDeath;
    public float3 DeathDirection;
}
