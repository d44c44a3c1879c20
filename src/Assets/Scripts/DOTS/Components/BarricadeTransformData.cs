/*
 * ECS component with a barricade's type, draw and centre positions, orientation axes, scale,
 * separate X and Z collision radii, cost and draw-skip flag.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct BarricadeTransformData : IComponentData
{
    public int BarricadeType;
    public float3 DrawPosition;
    public float3 CenterPosition;
    public float3 Forward;
    public float3 Right;
    public float Scale;
    public float CollisionRadiusX;
    public float CollisionRadiusZ;
    public bool CanShootAbove;
    public bool PreventDrawing;
    public int DeathParticleType;
    public int BarricadeCost;
}
