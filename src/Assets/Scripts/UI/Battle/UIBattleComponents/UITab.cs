/*
 * One tab in a UITabGroup. Hovering tints its background regardless of selection, clicking asks
 * the parent group to select it, and selection shows a border and the tab's content object. The
 * group reference found in Start is used only by OnClick, and SelectFromGroup and Deselect work
 * without it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    #region Private Members
    private bool _isSelected;
    private UITabGroup _tabGroup;
    #endregion Private Members



    #region Public Members
    public GameObject SelectedBorder;
    public Image BGImage;
    public Color DefaultColor;
    public Color SelectedColor;

    public GameObject ChildGameObject;
    #endregion Public Members



    #region Unity Methods
    private void Start()
    {
        BGImage.color = DefaultColor;
        InitReferences();
    }
    #endregion Unity Methods



    #region Public Methods
    public void OnClick()
    {
        _tabGroup.SelectTab(this);
    }

    public void SelectFromGroup()
    {
        // The guard makes repeated selection a no-op, whereas Deselect has no guard and always
        // hides both objects.
        if (!_isSelected)
        {
            _isSelected = true;

            SelectedBorder.SetActive(true);
            ChildGameObject.SetActive(true);
        }
    }

    public void Deselect()
    {
        _isSelected = false;

        SelectedBorder.SetActive(false);
        ChildGameObject.SetActive(false);
    }
    #endregion Public Methods



    #region Event Handlers
    public void OnPointerEnter(PointerEventData eventData)
    {
        BGImage.color = SelectedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        BGImage.color = DefaultColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The click sound plays from the pointer event, separately from OnClick, which performs
        // the selection.
        FMODManager.Instance.PlaySound("event:/2D/UI/UI_Click", Vector3.zero);
    }
    #endregion Event Handlers



    #region Private Methods
    private void InitReferences()
    {
        _tabGroup = GetComponentInParent<UITabGroup>();
    }
    #endregion Private Methods
}
