/*
 * Drives one selectable card button in a card group. On Start it fills the name, cost and icon
 * from virtual getters that subclasses override. On click it asks its parent UICardGroup to select
 * it. Selection keeps the highlighted tint, shows the cost instead of the name and calls the
 * overridable spawn notification. Deselect undoes this and clears the spawn manager's selection,
 * while hovering shows the selected look only until the pointer leaves an unselected card.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.EventSystems;

public class UICard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region Private Members
    private bool _isSelected;
    private Button _button;
    protected UICardGroup _uiGroup;
    private Color _unselectedColor;
    #endregion Private Members



    #region Public Members
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI CostText;
    public Image Icon;
    public Image BGImage;
    public Color DefaultColor;
    public Color SelectedColor;
    #endregion Public Members



    #region Unity Methods
    private void Awake()
    {
        _button = GetComponent<Button>();
        _unselectedColor = _button.colors.normalColor;
        _uiGroup = GetComponentInParent<UICardGroup>();
    }

    private void Start()
    {
        InitCard();
    }
    #endregion Unity Methods



    #region Public Methods
    public void OnClick()
    {
        // The group deselects every card, this one included, before reselecting it, so clicking an
        // already selected card clears and then re-sends its spawn selection.
        _uiGroup.SelectCard(this);
        FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
    }

    public void SelectFromGroup(SpawnGroupType spawnGroupType)
    {
        if (!_isSelected)
        {
            _isSelected = true;

            ColorBlock colorBlock = _button.colors;
            // The highlighted tint becomes the resting color while selected, and Deselect restores
            // the normal color cached in Awake.
            colorBlock.normalColor = _button.colors.highlightedColor;
            _button.colors = colorBlock;
            OnSelectNotifySpawnManager();

            NameText.enabled = false;
            CostText.enabled = true;
            BGImage.color = SelectedColor;
        }
    }

    public void Deselect() 
    {
        // Only a card that was selected clears the spawn manager's selection, so deselecting idle
        // cards leaves it alone.
        if (_isSelected)
        {
            SpawnManager.Instance.UnselectSpawnObject();
        }

        _isSelected = false;
        
        // _button is assigned in Awake, so this check skips the tint reset if Deselect arrives
        // before that.
        if (_button != null)
        {
            ColorBlock colorBlock = _button.colors;
            colorBlock.normalColor = _unselectedColor;
            _button.colors = colorBlock;
        }

        NameText.enabled = true;
        CostText.enabled = false;
        BGImage.color = DefaultColor;
    }
    #endregion Public Methods




    #region Event Handlers
    public void OnPointerEnter(PointerEventData eventData)
    {
        NameText.enabled = false;
        CostText.enabled = true;
        BGImage.color = SelectedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_isSelected)
        {
            NameText.enabled = true;
            CostText.enabled = false;
            BGImage.color = DefaultColor;
        }
    }
    #endregion Event Handlers



    #region Protected Methods
    protected virtual void OnSelectNotifySpawnManager()
    {
    }

    protected virtual string GetUnitName()
    {
        return "";
    }

    protected virtual int GetUnitCost()
    {
        return 0;
    }

    protected virtual string GetIconPath()
    {
        return "";
    }

    protected void InitCard()
    {
        DisplayCaracs(GetUnitName(), GetUnitCost(), GetIconPath());
    }

    protected void DisplayCaracs(string name, int cost, string iconPath)
    {
        NameText.text = name.ToUpper();
        CostText.text = FormatCost(cost);
        Icon.sprite = Resources.Load<Sprite>(iconPath);
    }
    #endregion Protected Methods



    #region Private Methods
    private string FormatCost(int cost)
    {
        // Invariant culture with N0 gives comma grouping and no decimals, so 1500 becomes
        // "$1,500".
        return "$" + cost.ToString("N0", CultureInfo.InvariantCulture);
    }
    #endregion Private Methods
}
