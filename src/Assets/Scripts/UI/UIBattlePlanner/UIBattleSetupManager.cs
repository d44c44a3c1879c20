/*
 * Drives the pre-battle setup panel. It shows or hides the panel, forwards clear requests to
 * SpawnManager, and writes army counts, costs and objective state into text fields whenever
 * callers push new values. On Start it hides the baby and zombie controls in campaign mode, then
 * fades an overlay image out. The instance registers itself as a static singleton in Awake and
 * clears it in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBattleSetupManager : MonoBehaviour
{

    // Singleton
    [HideInInspector]
    public static UIBattleSetupManager Instance = null;
    public GameObject BattleSetupPanel;

    [Header("Army Count")]
    public TextMeshProUGUI HumansNBText;
    public TextMeshProUGUI HumansTotalText;
    public TextMeshProUGUI ZombieNBText;
    public TextMeshProUGUI ZombieTotalText;
    [Header("Objectives")]
    public TextMeshProUGUI PlaceBabyText;
    public TextMeshProUGUI PlaceZombiesText;
    public TextMeshProUGUI PlaceHumansText;
    [Header("CampaignDisable")]
    public GameObject BabyTab;
    public GameObject BabyGrid;
    public GameObject ZombieTab;
    public GameObject ZombieGrid;
    public UITab CampaignFirstTabToSelect;
    public GameObject ClearZombiesButton;
    [Header("FadeToBlack")]
    public Image FadeToBlackImage;
    /// <summary>
    /// Fade timing is in real seconds. Alpha drops by tick divided by duration on every tick, so
    /// 0.05 / 0.5 gives 0.1 per step, and a fully opaque image clears in 10 steps, about 0.5 s.
    /// </summary>
    private float _fadeToBlackTick = 0.05f;
    private float _fadeToBlackTotalDuration = 0.5f;

    // Singleton
    private void Awake()
    {
        // The last instance to wake becomes the shared one; Instance is null before Awake and
        // after this object is destroyed.
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    // MonoBehaviour

    // --- Life Time

    private void Start()
    {
        InitCampaignShowHide();
        StartFadeToBlack();
    }

    // Public

    // -- Show Hide

    public void ShowBattleSetupUI()
    {
        BattleSetupPanel.SetActive(true);
    }

    public void HideBattleSetupUI()
    {
        BattleSetupPanel.SetActive(false);
    }

    public void ClearHumans()
    {
        SpawnManager.Instance.ClearHumans();
    }

    public void ClearBarricades()
    {
        SpawnManager.Instance.ClearBarricades();
    }

    public void ClearZombies()
    {
        SpawnManager.Instance.ClearZombies();
    }

    public void UpdateArmyCostsDisplay(int barricadeTotalCost, int totalHumansCost, int totalZombiesCost)
    {
        // Counts show units still alive, spawned minus dead; N0 with invariant culture prints
        // whole numbers with comma grouping, for example 1234 as 1,234.
        HumansNBText.text = "HUMANS: " + (BattleController.Instance.NbHumansSpawned - BattleController.Instance.NbHumansDead).ToString("N0", CultureInfo.InvariantCulture);
        ZombieNBText.text = "ZOMBIES: " + (BattleController.Instance.NbZombiesSpawned - BattleController.Instance.NbZombiesDead).ToString("N0", CultureInfo.InvariantCulture);
        // Barricade cost is added to the humans' total, so it counts against the human side.
        HumansTotalText.text = "$" + (barricadeTotalCost + totalHumansCost).ToString("N0", CultureInfo.InvariantCulture);
        ZombieTotalText.text = "$" + totalZombiesCost.ToString("N0", CultureInfo.InvariantCulture);
    }

    public void UpdateObjectives(bool babyDone, bool zombiesDone, bool humansDone)
    {
        // A completed objective is struck through, and an uncompleted one is reset to normal
        // style.
        PlaceBabyText.fontStyle = babyDone ? FontStyles.Strikethrough : FontStyles.Normal;
        PlaceZombiesText.fontStyle = zombiesDone ? FontStyles.Strikethrough : FontStyles.Normal;
        PlaceHumansText.fontStyle = humansDone ? FontStyles.Strikethrough : FontStyles.Normal;
    }

    // Private

    // -- Campaign

    private void InitCampaignShowHide()
    {
        if (CampaignManager.Instance.IsCampaign)
        {
            BabyTab.SetActive(false);
            BabyGrid.SetActive(false);
            ZombieTab.SetActive(false);
            ZombieGrid.SetActive(false);
            ClearZombiesButton.SetActive(false);
            // With the baby and zombie tabs hidden, the configured tab is selected from its group
            // instead.
            CampaignFirstTabToSelect.SelectFromGroup();
        }
    }

    // -- Fade To Black

    private void StartFadeToBlack()
    {
        float alphaStep = _fadeToBlackTick / _fadeToBlackTotalDuration;
        StartCoroutine(FadeToBlackCoroutine(alphaStep));
    }

    IEnumerator FadeToBlackCoroutine(float alphaStep)
    {
        // Waits use real time, so the fade still runs when Time.timeScale is zero; the loop ends
        // once alpha reaches zero or below.
        while (FadeToBlackImage.color.a > 0)
        {
            yield return new WaitForSecondsRealtime(_fadeToBlackTick);
            FadeToBlackImage.color = new Color(FadeToBlackImage.color.r, FadeToBlackImage.color.g, FadeToBlackImage.color.b, FadeToBlackImage.color.a - alphaStep);
        }
    }
}
