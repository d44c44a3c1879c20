/*
 * Card for placing the baby: selecting it asks SpawnManager to spawn a baby in the card's group,
 * at no cost and with a fixed icon.
 */
using UnityEngine;

public class UIBabyCard : UICard
{
    override protected void OnSelectNotifySpawnManager()
    {
        SpawnManager.Instance.SelectBabyToSpawn(_uiGroup.SpawnGroupType);
    }

    override protected string GetUnitName()
    {
        return "Baby";
    }

    override protected int GetUnitCost()
    {
        return 0;
    }

    override protected string GetIconPath()
    {
        return "UI/Icons/Barricades/Baby";
    }
}
