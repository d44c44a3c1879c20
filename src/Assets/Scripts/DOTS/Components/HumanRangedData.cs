/*
 * ECS component with a ranged unit's burst settings and last fire time.
 */
using Unity.Entities;

public struct HumanRangedData : IComponentData
{
    public int NbBulletsToFire;
    public float FireAngle;
    public float DelayBetweenBullets;
    public float LastTimeFired;
}
