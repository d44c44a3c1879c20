/*
 * Lets a UI button choose a brush size and show its selection through its background color. A
 * parent UIBrushGroup decides which button is selected, and hovering highlights a button without
 * selecting it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBrushButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    // Private

    private bool _isSelected = false;
    private UIBrushGroup _uiGroup;

    // Serialize Fields

    public Image BGImage;
    public Color DefaultColor;
    public Color SelectedColor;
    public int BrushSize;

    // MonoBehaviour

    // --- Life Cycle

    private void Awake()
    {
        // Looked up once; OnClick relies on it being found.
        _uiGroup = GetComponentInParent<UIBrushGroup>();
    }

    private void Start()
    {

    }

    // Public

    public void OnClick()
    {
        _uiGroup.SelectBrushSize(this);
        SpawnManager.Instance.SelectBrushSize(BrushSize);
        FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
    }

    public void SelectFromGroup()
    {
        //Do not play the onHover sound
        if (!_isSelected)
        {
            _isSelected = true;
            BGImage.color = SelectedColor;
        }

    }

    public void Deselect()
    {
        _isSelected = false;
        BGImage.color = DefaultColor;
    }

    //Interfaces

    public void OnPointerEnter(PointerEventData eventData)
    {
        BGImage.color = SelectedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Hover always highlights, but a selected button keeps its highlight when the pointer
        // leaves.
        if (!_isSelected)
        {
            BGImage.color = DefaultColor;
        }
    }
}
