/*
 * ECS component tracking whether navigation is blocked now, last frame, and for how long.
 */
using Unity.Entities;

public struct NavAgentData : IComponentData
{
    public bool NavBlocked;
    public bool NavBlockedLastFrame;
    public float LastTimeBlocked;
    public float TimeBlockedContinous;
    public int NbCollisionsLastBlock;
}
