/*
 * Gives hover, text and click feedback for the UI Button on the same object. The background turns
 * to HoverColor on pointer enter only when the button is interactable, and returns to DefaultColor
 * on exit or disable. The text colour is set from interactable each frame, and a click sound plays
 * only while the button is interactable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private Button _button;

    public Image BGImage;
    public Color DefaultColor;
    public Color HoverColor;

    public TextMeshProUGUI ButtonText;
    public Color TextColorDefault;
    public Color TextColorDisabled;

    void Awake()
    {
        _button = GetComponent<Button>();
        BGImage.color = DefaultColor;
        ManageDisabledColor();
    }

    /// <summary>
    /// Resets the background so a button hidden while hovered does not come back highlighted.
    /// </summary>
    void OnDisable()
    {
        BGImage.color = DefaultColor;
    }

    /// <summary>
    /// Polls every frame so interactable changes made elsewhere, such as DisableButton, update the
    /// text colour.
    /// </summary>
    void Update()
    {
        ManageDisabledColor();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_button.interactable)
        {
            BGImage.color = HoverColor;
        }
    }

    public void DisableButton()
    {
        _button.interactable = false;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        BGImage.color = DefaultColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_button.interactable)
        {
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Click", Vector3.zero);
        }
    }

    private void ManageDisabledColor()
    {
        ButtonText.color = _button.interactable ? TextColorDefault : TextColorDisabled;
    }
}
