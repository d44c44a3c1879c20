/*
 * Mesh drawer for one barricade type, taking its material from that type's data.
 */
using UnityEngine;

public class InstancedBarricadeDrawer : InstancedMeshDrawer
{
    public InstancedBarricadeDrawer(BarricadeRendererSystem.DataPerBarricadeType data, Mesh mesh, int drawerID)
        : base(mesh, data.Material)
    {
    }
}
