/*
 * ECS component with the current animation id, normalized and random time, transition progress and
 * duration, and end and draw-skip flags.
 */
using Unity.Entities;

public struct TextureAnimatorData : IComponentData
{
    public int UnitType;
    public int CurrentAnimationId;
    public float AnimationNormalizedTime;
    public float RandomNormalizedTime;
    public float TransitionProgress;
    public float TransitionDuration;
    public bool AnimEnded;
    public bool PreventDrawing;
}
