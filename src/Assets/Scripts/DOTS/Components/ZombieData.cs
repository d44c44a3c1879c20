/*
 * An empty tag component: an entity is marked only by having it.
 */
using Unity.Entities;

public struct ZombieData : IComponentData
{
}
