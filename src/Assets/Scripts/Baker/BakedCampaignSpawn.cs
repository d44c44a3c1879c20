using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The armies a campaign map starts with: its zombies per type (cells and facings) and the baby.
/// </summary>
public class BakedCampaignSpawn : ScriptableObject
{
    [Serializable]
    public class ZombieSpawn
    {
        /// <summary>
        /// Cast to UnitType when spawned.
        /// </summary>
        public int ZombieType;
        /// <summary>
        /// Read index by index with Forwards, so both lists need the same length.
        /// </summary>
        public List<int> CellIDs = new List<int>();
        public List<float3> Forwards = new List<float3>();
    }

    [Serializable]
    public class BabySpawnData
    {
        public float3 WorldPosition;
        public float3 WorldForward;
    }

    public List<ZombieSpawn> ZombieSpawnsPerType = new List<ZombieSpawn>();
    public BabySpawnData BabySpawn = new BabySpawnData();
}
