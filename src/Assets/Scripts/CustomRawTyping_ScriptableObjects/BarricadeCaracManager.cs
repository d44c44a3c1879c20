/*
 * Loads barricade stats from a CSV text asset into a dictionary keyed by barricade type during
 * Awake, then serves lookups through a static instance kept across scene loads. Each line after
 * the header is split on commas and parsed by column position, so lookups only work once Awake has
 * run.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class BarricadeCaracManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static BarricadeCaracManager Instance;


    private void Awake()
    {
        // A later instance replaces this reference.
        Instance = this;

        DontDestroyOnLoad(gameObject);

        InitCaracsFromFile();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    private Dictionary<BarricadeType, BarricadeCaracRawData> _barricadeCaracDictionary;

    public TextAsset BarricadeCaracCSVFile;


    public BarricadeCaracRawData GetBarricadeCaracDataForType(BarricadeType barricadeType)
    {
        // Throws if the type had no row in the CSV.
        return _barricadeCaracDictionary[barricadeType];
    }



    private void InitCaracsFromFile()
    {
        _barricadeCaracDictionary = new Dictionary<BarricadeType, BarricadeCaracRawData>();

        string[] splittedFile = BarricadeCaracCSVFile.text.Split('\n');

        //Start at 1 because first line is for column names
        for (int i = 1; i < splittedFile.Length; i++)
        {
            string[] splittedLine = splittedFile[i].Split(',');

            AddBarricadeCaracToDictionary(splittedLine);
        }
    }

    private void AddBarricadeCaracToDictionary(string[] splittedRawCaracData)
    {
        // Column 0 holds the type's integer value; columns 1 and 9 are not read.
        BarricadeType type = (BarricadeType)int.Parse(splittedRawCaracData[0]);

        BarricadeCaracRawData barricadeCaracData = new BarricadeCaracRawData();

        barricadeCaracData.Name = splittedRawCaracData[2];

        barricadeCaracData.Health = int.Parse(splittedRawCaracData[3]);

        //We remove 0.01 so that, if we put the border of our weapon on top of the border of a wall, it will not collide. Otherwise there would be extra mechanics :)
        barricadeCaracData.CollisionRadiusX = float.Parse(splittedRawCaracData[4], CultureInfo.InvariantCulture) - 0.01f;
        // For example, a radius of 0.5 in the file is stored as 0.49.
        barricadeCaracData.CollisionRadiusZ = float.Parse(splittedRawCaracData[5], CultureInfo.InvariantCulture) - 0.01f;

        // Only 1 yields true; any other integer yields false.
        barricadeCaracData.CanShootAbove = int.Parse(splittedRawCaracData[6]) == 1;

        barricadeCaracData.TransformCenterXOffset = float.Parse(splittedRawCaracData[7], CultureInfo.InvariantCulture);

        barricadeCaracData.DeathParticleType = int.Parse(splittedRawCaracData[8]);

        barricadeCaracData.BarricadeCost = int.Parse(splittedRawCaracData[10]);

        // A second row with the same type makes Add throw.
        _barricadeCaracDictionary.Add(type, barricadeCaracData);
    }
}
