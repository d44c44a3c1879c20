/*
 * Fills the spawn information panel for the chosen tool, reachable through the static Instance.
 * ShowPanel switches on the tool type. Characters show health, a computed damage per second,
 * range, cost and a photo, and turn on the brush panel only for zombies. Barricades and the baby
 * hide the character-only elements and the brush panel. Each opening rebuilds the help text from
 * the last binding of the camera and brush-rotation actions, so rebound keys appear the next time
 * the panel opens, and the description is a fixed string picked by spawn group.
 */
using System;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UISpawnTool : MonoBehaviour
{
    #region Private Members
    /// <summary>
    /// Fixed description texts, one for each SpawnGroupType that GetUnitDescription handles.
    /// </summary>
    private string _babyDescription = "This little thing may be the only hope of mankind. Place her wisely!";
    private string _barricadeLowDescription = "Low barricades are less resistant than the high ones, but ranged units can shoot over it.";
    private string _barricadeHighDescription = "High barricades are more resistant than the low ones, but ranged units can't shoot over it.";
    private string _humansMeleeDescription = "Melee units are great to hold the line. They are very resistant, but have a short range.";
    private string _humansRangedDescription = "Ranged units are not very resistant, but can shoot zombies from great distances. Make good use of barricades to protect them!";
    private string _zombiesWalkers = "Walkers are very slow, but can nevertheless be deadly!";
    private string _zombieRunners = "Careful with those ones! They can reach your defense line quicker than you imagined!";
    #endregion Private Members



    #region Public Members
    [HideInInspector]
    public static UISpawnTool Instance;
    public GameObject SpawnPanel;
    public GameObject BrushPanel;

    [Header("Caracs")]
    public TextMeshProUGUI UnitNameText;
    public TextMeshProUGUI HPText;
    public TextMeshProUGUI DPSText;
    public TextMeshProUGUI RangeText;
    public TextMeshProUGUI CostText;
    public Image UnitPhoto;
    public TextMeshProUGUI UnitDescription;

    [Header("On/Off Elements")]
    public GameObject[] CharacterSpecificCaracElements;

    [Header("HelpKeys")]
    public TextMeshProUGUI MoveCameraKeysText;
    public TextMeshProUGUI RotateBrushKeysText;
    #endregion Public Members


    #region Unity Methods
    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }
    #endregion Unity Methods



    #region Public Methods
    public void ShowPanel(SpawnToolType spawnType, SpawnGroupType spawnGroupType, UnitCaracRawData characterRawData, 
        BarricadeCaracRawData barricadeRawData, UnitType characterType, BarricadeType barricadeType)
    {
        SpawnPanel.SetActive(true);
        // Help keys are rebuilt on every opening, so bindings changed in the options menu show
        // without a restart.
        UpdateHelpKeys();

        switch (spawnType)
        {
            case SpawnToolType.Character:
                ShowHideCharacterSpecificElements(true);
                UnitNameText.text = characterRawData.DisplayName.ToUpper();
                HPText.text = characterRawData.Health.ToString();
                DPSText.text = GetDPSDisplayValue(characterRawData.AttackDamage, characterRawData.AttackCooldown, characterRawData.NbBulletsToFire, characterRawData.BulletZoneEffectRadius);
                // "F" uses two decimals and a dot separator, e.g. a range of 12.5 shows as
                // "12.50m".
                RangeText.text = characterRawData.AttackRange.ToString("F", CultureInfo.InvariantCulture) + "m";
                CostText.text = FormatCost(characterRawData.UnitCost);
                UnitDescription.text = GetUnitDescription(spawnGroupType);
                UnitPhoto.sprite = Resources.Load<Sprite>("UI/Icons/Units/" + characterType.ToString());
                // The brush size controls appear only when the unit data flags a zombie.
                BrushPanel.SetActive(characterRawData.IsZombie);
                break;
            case SpawnToolType.Barricade:
                ShowHideCharacterSpecificElements(false);
                UnitNameText.text = barricadeRawData.Name.ToUpper();
                HPText.text = barricadeRawData.Health.ToString();
                CostText.text = FormatCost(barricadeRawData.BarricadeCost);
                UnitDescription.text = GetUnitDescription(spawnGroupType);
                UnitPhoto.sprite = Resources.Load<Sprite>("UI/Icons/Barricades/" + barricadeType.ToString());
                BrushPanel.SetActive(false);
                break;
            case SpawnToolType.Baby:
                ShowHideCharacterSpecificElements(false);
                UnitNameText.text = "BABY";
                // The baby's values are fixed here rather than read from data.
                HPText.text = "1";
                CostText.text = "$0";
                UnitDescription.text = GetUnitDescription(spawnGroupType);
                // The baby icon is loaded from the barricade icon folder.
                UnitPhoto.sprite = Resources.Load<Sprite>("UI/Icons/Barricades/" + "Baby");
                BrushPanel.SetActive(false);
                break;
            // Any other tool type shows the panel with whatever it last displayed.
            default:
                break;
        }
    }

    public void HidePanel()
    {
        SpawnPanel.SetActive(false);
    }
    #endregion Public Methods



    #region Private Methods
    private void UpdateHelpKeys()
    {
        UpdateHelpKeysMoveCamera();
        UpdateHelpKeysRotateBrush();
    }

    private void UpdateHelpKeysMoveCamera()
    {
        string forward = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.TranslateForward));
        string left = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.TranslateLeft));
        string backward = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.TranslateBackward));
        string right = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.TranslateRight));

        MoveCameraKeysText.text = forward + " " + left + " " + backward + " " + right; 
    }

    private void UpdateHelpKeysRotateBrush()
    {
        string rotateBrushLeft = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.RotateBrushLeft));
        string rotateBrushRight = AddKeyDecoration(GetLastBindingName(InputManager.Instance.RTSCameraInputActionSet.RotateBrushRight));

        RotateBrushKeysText.text = rotateBrushLeft + ", " + rotateBrushRight; 
    }
    
    private string GetLastBindingName(InControl.PlayerAction action)
    {
        // Shows the last binding, like KeyBindingController, which drops the first binding when a
        // new one is added so the newest sits at the end; throws if the action has no bindings.
        return action.Bindings[action.Bindings.Count - 1].Name;
    }

    private string AddKeyDecoration(string key)
    {
        return "[" + key + "]";
    }

    private void ShowHideCharacterSpecificElements(bool show)
    {
        foreach (var element in CharacterSpecificCaracElements)
        {
            element.SetActive(show);
        }
    }

    private string GetDPSDisplayValue(int attackDamage, float attackCooldown, int nbBulletsFired, float bulletZoneRadius)
    {
        // Damage is multiplied by the square of the bullet zone radius, used as an area factor.
        float radiusSquare = bulletZoneRadius * bulletZoneRadius;

        // a zero radius must not cancel out the damage
        if (radiusSquare == 0)
        {
            radiusSquare = 1f;
        }

        // Converts the cooldown in seconds into a rate, e.g. a cooldown of 0.5 gives 2 shots per
        // second.
        float shotsPerSecond = 1f / attackCooldown;

        // Example: damage 10, radius 2 (factor 4), 3 bullets and cooldown 0.5 (2 shots/s) give
        // 10*4*3*2 = 240, shown as "240.00/s"; with radius 0 the factor is 1, giving 60.00/s.
        return (attackDamage * radiusSquare * nbBulletsFired * shotsPerSecond).ToString("F", CultureInfo.InvariantCulture) + "/s";
    }

    private string GetUnitDescription(SpawnGroupType spawnGroupType)
    {
        // Spawn groups with no case here get an empty description.
        string description = "";

        switch (spawnGroupType)
        {
            case SpawnGroupType.Baby:
                description = _babyDescription;
                break;
            case SpawnGroupType.Barricade_Low:
                description = _barricadeLowDescription;
                break;
            case SpawnGroupType.Barricade_High:
                description = _barricadeHighDescription;
                break;
            case SpawnGroupType.Human_Melee:
                description = _humansMeleeDescription;
                break;
            case SpawnGroupType.Human_Ranged:
                description = _humansRangedDescription;
                break;
            case SpawnGroupType.Zombie_Walker:
                description = _zombiesWalkers;
                break;
            case SpawnGroupType.Zombie_Runner:
                description = _zombieRunners;
                break;
            default:
                break;
        }

        return description;
    }

    private string FormatCost(int cost)
    {
        // Same formatting as the budget panel, e.g. 1500 becomes "$1,500".
        return "$" + cost.ToString("N0", CultureInfo.InvariantCulture);
    }
    #endregion Private Methods
}
