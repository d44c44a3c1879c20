/*
 * Card for one UnitType: the UICard base calls these overrides to get the display name and cost
 * from UnitCaracManager's data for that type, and an icon path. When the card is selected, they
 * tell SpawnManager which unit and spawn group to place.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICharacterCard : UICard
{
    #region Public Members
    public UnitType UnitType;
    #endregion Public Members



    #region Protected Methods
    protected override void OnSelectNotifySpawnManager()
    {
        SpawnManager.Instance.SelectCharacterTypeToSpawn(UnitType, _uiGroup.SpawnGroupType);
    }

    protected override string GetUnitName()
    {
        return UnitCaracManager.Instance.GetUnitCaracDataForUnitType(UnitType).DisplayName;
    }

    protected override int GetUnitCost()
    {
        return UnitCaracManager.Instance.GetUnitCaracDataForUnitType(UnitType).UnitCost;
    }

    protected override string GetIconPath()
    {
        // The path is built from the enum member name, so the icon asset must be named exactly
        // like the UnitType value.
        return "UI/Icons/Units/" + UnitType.ToString();
    }
    #endregion Protected Methods
}
