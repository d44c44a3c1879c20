/*
 * A button that can stay highlighted. Select paints the hover colour, and pointer exit restores
 * the default colour only while the button is unselected.
 */
using UnityEngine;

public class SelectableButton : SimpleButton
{
    [HideInInspector]
    public bool IsSelected;
    
    public void Select()
    {
        BGImage.color = HoverColor;
        IsSelected = true;
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!IsSelected)
        {
            BGImage.color = DefaultColor;
        }
    }
}
