/*
 * Shared component; entities are grouped into chunks by BulletType value.
 */
using Unity.Entities;

public struct BulletTypeFilterData : ISharedComponentData
{
    public int BulletType;
}
