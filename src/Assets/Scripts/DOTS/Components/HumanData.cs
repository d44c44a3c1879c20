/*
 * Empty tag component; entities are matched only by its presence.
 */
using Unity.Entities;

public struct HumanData : IComponentData
{
}
