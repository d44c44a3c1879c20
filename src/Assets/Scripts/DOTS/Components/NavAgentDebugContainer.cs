/*
 * Plain struct, not a component, grouping an agent's position and direction vectors.
 */
using Unity.Mathematics;

public struct NavAgentDebugContainer
{
    public float3 AgentPosition;
    public float3 InitialDirection;
    public float3 CorrectedDirection;
    public float3 SeparationDirection;
    public float3 CollisionDirection;
}
