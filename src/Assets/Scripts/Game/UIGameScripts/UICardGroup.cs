/*
 * Makes selection among its child cards exclusive: SelectCard deselects every card before
 * selecting the requested one, and enabling or disabling the group clears all selections.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICardGroup : MonoBehaviour
{
    #region Private Members
    private List<UICard> _cards;
    #endregion Private Members



    #region Public Members
    public SpawnGroupType SpawnGroupType;
    #endregion Public Members


    #region Unity Methods
    void Awake()
    {
        // The list is collected once in Awake, and GetComponentsInChildren skips inactive children
        // by default.
        _cards = new List<UICard>(GetComponentsInChildren<UICard>());
    }

    void OnEnable()
    {
        DeselectAll();
    }

    void OnDisable() 
    {
        DeselectAll();
    }
    #endregion Unity Methods



    #region Public Methods
    public void SelectCard(UICard cardToSelect)
    {
        DeselectAll();
        cardToSelect.SelectFromGroup(SpawnGroupType);
    }
    #endregion Public Methods



    #region Private Methods
    private void DeselectAll()
    {
        foreach (var card in _cards)
        {
            card.Deselect();
        }
    }
    #endregion Private Methods
}
