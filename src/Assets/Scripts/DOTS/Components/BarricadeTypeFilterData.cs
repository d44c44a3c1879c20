/*
 * Shared component; entities are grouped into chunks by BarricadeType value.
 */
using Unity.Entities;

public struct BarricadeTypeFilterData : ISharedComponentData
{
    public int BarricadeType;
}
