using System;
using Unity.Entities;
using UnityEngine;

namespace DataOrientedDataHolder
{
    /// <summary>
    /// What the bullet renderer draws for a bullet type: the prefab holding the mesh and material.
    /// </summary>
    [Serializable]
    public struct SimpleMeshRenderingData : ISharedComponentData
    {
        public GameObject ObjectPrefab;
    }
}
