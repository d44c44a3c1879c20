/*
 * Shared component holding a unit type as an integer, so queries can filter by type.
 */
using Unity.Entities;

public struct UnitTypeFilterData : ISharedComponentData
{
    public int UnitType;
}
