/*
 * Card for one barricade type set in the Inspector. Its name and cost come from
 * BarricadeCaracManager's data for that type, its icon path is built from the enum name, and
 * selecting it asks SpawnManager to spawn that type.
 */
using UnityEngine;

public class UIBarricadeCard : UICard
{
    //Serialize Fields
    public BarricadeType BarricadeType;

    //Life Cycle
    override protected void OnSelectNotifySpawnManager()
    {
        SpawnManager.Instance.SelectBarricadeTypeToSpawn(BarricadeType, _uiGroup.SpawnGroupType);
    }

    override protected string GetUnitName()
    {
        return BarricadeCaracManager.Instance.GetBarricadeCaracDataForType(BarricadeType).Name;
    }

    override protected int GetUnitCost()
    {
        return BarricadeCaracManager.Instance.GetBarricadeCaracDataForType(BarricadeType).BarricadeCost;
    }

    override protected string GetIconPath()
    {
        return "UI/Icons/Barricades/" + BarricadeType.ToString();
    }
}
