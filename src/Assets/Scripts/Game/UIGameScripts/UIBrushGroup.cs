/*
 * Manages the brush-size buttons found among this object's children as a single-choice group,
 * reachable through the static Instance. Every selection path first deselects all buttons. On
 * enable, the button whose BrushSize matches SpawnManager's current size is selected, so the group
 * shows the active brush each time it appears.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBrushGroup : MonoBehaviour
{
    #region Private Members
    private List<UIBrushButton> _brushButtons;
    #endregion Private Members

    #region Public Members
    [HideInInspector]
    public static UIBrushGroup Instance;
    #endregion Public Members



    #region Unity Methods
    void Awake()
    {
        // Buttons are collected once in Awake, so children added later are not part of the group.
        _brushButtons = new List<UIBrushButton>(GetComponentsInChildren<UIBrushButton>());
        Instance = this;
    }

    void OnEnable()
    {
        DeselectAll();
        SelectCurrentBrushSize();
    }

    void OnDisable() 
    {
        DeselectAll();
    }

    void OnDestroy()
    {
        Instance = null;
    }
    #endregion Unity Methods



    #region Public Methods
    public void SelectFirstBrush()
    {
        DeselectAll();
        // Indexes the first collected child, so it throws if the group has no buttons.
        SelectBrushSize(_brushButtons[0]);
    }

    public void SelectBrushSize(UIBrushButton buttonToSelect)
    {
        DeselectAll();
        buttonToSelect.SelectFromGroup();
    }
    #endregion Public Methods



    #region Private Methods
    private void DeselectAll()
    {
        foreach (var button in _brushButtons)
        {
            button.Deselect();
        }
    }

    private void SelectCurrentBrushSize()
    {
        int brushSize = SpawnManager.Instance.BrushSize;
        foreach (var button in _brushButtons)
        {
            // The first match wins; if no button carries the current size, all stay deselected.
            if(button.BrushSize == brushSize)
            {
                button.SelectFromGroup();
                break;
            }
        }
    }
    #endregion Private Methods
}
