/*
 * Dynamic buffer element holding one Entity reference per slot.
 */
using Unity.Entities;

public struct UnitBulletBufferElement : IBufferElementData
{
    public Entity Value;
}
