/*
 * Instanced mesh drawer for bullets, built from a mesh and per-type material.
 */
using UnityEngine;

public class InstancedBulletDrawer : InstancedMeshDrawer
{
    public InstancedBulletDrawer(BulletRendererSystem.DataPerBulletType data, Mesh mesh)
        : base(mesh, data.Material)
    {
    }
}
