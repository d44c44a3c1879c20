using System;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// What the barricade renderer draws for a barricade type: the prefab holding the mesh and material, and the LOD meshes.
/// </summary>
[Serializable]
public struct BarricadeRenderingData : ISharedComponentData
{
    public GameObject ObjectPrefab;
    public Mesh LOD1;
    public Mesh LOD2;
}
