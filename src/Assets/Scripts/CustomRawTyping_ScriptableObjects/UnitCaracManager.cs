/*
 * Loads unit characteristics from a CSV text asset into a dictionary keyed by UnitType, once, when
 * the object wakes, and serves them through GetUnitCaracDataForUnitType. Awake sets Instance,
 * keeps the object across scene loads and parses the file, so the data is ready before any Start
 * call in its scene. Each row after the header becomes one UnitCaracRawData, with floats read in
 * the invariant culture.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class UnitCaracManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static UnitCaracManager Instance;


    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);

        InitCaracsFromFile();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    private Dictionary<UnitType, UnitCaracRawData> _unitCaracDictionary;

    public TextAsset UnitCaracCSVFile;


    /// <summary>
    /// Throws KeyNotFoundException for a type that had no CSV row.
    /// </summary>
    public UnitCaracRawData GetUnitCaracDataForUnitType(UnitType unitType)
    {
        return _unitCaracDictionary[unitType];
    }



    private void InitCaracsFromFile()
    {
        _unitCaracDictionary = new Dictionary<UnitType, UnitCaracRawData>();

        // Rows are split on '\n' only and fields on ',' with no quoting, so no field may contain a
        // comma.
        string[] splittedFile = UnitCaracCSVFile.text.Split('\n');

        //Start at 1 because first line is for column names
        for (int i = 1; i < splittedFile.Length; i++)
        {
            AddUnitCaracToDictionary(splittedFile[i].Split(','));
        }
    }

    private void AddUnitCaracToDictionary(string[] splittedRawCaracData)
    {
        // Column 0 is the numeric UnitType (0 is Z_Walker_Infected, 10 is H_Melee_Baseball);
        // column 1 is never read, and columns 2 to 29 fill the fields in order. A malformed number
        // throws FormatException, which stops loading the remaining rows.
        UnitType type = (UnitType)int.Parse(splittedRawCaracData[0]);

        UnitCaracRawData unitCaracData = new UnitCaracRawData();

        unitCaracData.DisplayName = splittedRawCaracData[2];
        // Flags are true only for 1; any other integer means false.
        unitCaracData.IsZombie = int.Parse(splittedRawCaracData[3]) == 1;
        unitCaracData.IsMelee = int.Parse(splittedRawCaracData[4]) == 1;
        unitCaracData.Health = int.Parse(splittedRawCaracData[5]);
        unitCaracData.UnitCost = int.Parse(splittedRawCaracData[6]);
        unitCaracData.NavMaxSpeed = ParseFloat(splittedRawCaracData[7]);
        unitCaracData.NavNeighbourRadius = ParseFloat(splittedRawCaracData[8]);
        unitCaracData.CollisionRadius = ParseFloat(splittedRawCaracData[9]);
        unitCaracData.AttackRange = ParseFloat(splittedRawCaracData[10]);
        unitCaracData.AttackDamage = int.Parse(splittedRawCaracData[11]);
        unitCaracData.AttackCooldown = ParseFloat(splittedRawCaracData[12]);
        unitCaracData.MeleeHitYOffset = ParseFloat(splittedRawCaracData[13]);
        unitCaracData.BulletType = int.Parse(splittedRawCaracData[14]);
        unitCaracData.NbBulletsToFire = int.Parse(splittedRawCaracData[15]);
        unitCaracData.NbBulletToSpawn = int.Parse(splittedRawCaracData[16]);
        unitCaracData.FireAngle = ParseFloat(splittedRawCaracData[17]);
        unitCaracData.DelayBetweenBullets = ParseFloat(splittedRawCaracData[18]);
        unitCaracData.BulletSpeed = ParseFloat(splittedRawCaracData[19]);
        unitCaracData.BulletDetectionZOffset = ParseFloat(splittedRawCaracData[20]);
        unitCaracData.BulletDetectionRadius = ParseFloat(splittedRawCaracData[21]);
        unitCaracData.BulletScale = ParseFloat(splittedRawCaracData[22]);
        unitCaracData.BulletZoneEffectRadius = ParseFloat(splittedRawCaracData[23]);
        unitCaracData.BulletSpawnOffsetX = ParseFloat(splittedRawCaracData[24]);
        unitCaracData.BulletSpawnOffsetY = ParseFloat(splittedRawCaracData[25]);
        unitCaracData.BulletSpawnOffsetZ = ParseFloat(splittedRawCaracData[26]);
        unitCaracData.HitParticleType = int.Parse(splittedRawCaracData[27]);
        unitCaracData.ShootParticleType = int.Parse(splittedRawCaracData[28]);
        unitCaracData.HitWallParticleType = int.Parse(splittedRawCaracData[29]);

        // Add throws ArgumentException when two rows share a UnitType id.
        _unitCaracDictionary.Add(type, unitCaracData);
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse as one half whatever the machine's locale, where
    /// some cultures expect a decimal comma.
    /// </summary>
    private float ParseFloat(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }
}
