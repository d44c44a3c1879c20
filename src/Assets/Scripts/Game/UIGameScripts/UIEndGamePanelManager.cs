/*
 * Toggles the battle's loading panel, start text and end-game panel through the static Instance;
 * Start hides all three via ResetEndGamePanel, and the Display and Hide methods each flip one
 * object without touching the others.
 */
using TMPro;
using UnityEngine;

public class UIEndGamePanelManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static UIEndGamePanelManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    #region Public Members
    public GameObject LoadingPanel;
    public GameObject StartBattleText;
    public GameObject EndGamePanel;
    public TextMeshProUGUI EndGameText;
    #endregion Public Members



    #region Unity Methods
    private void Start()
    {
        ResetEndGamePanel();
    }
    #endregion Unity Methods



    #region Public Methods
    public void DisplayBattleLoading()
    {
        LoadingPanel.SetActive(true);
    }

    public void HideBattleLoading()
    {
        LoadingPanel.SetActive(false);
    }

    public void DisplayStartBattleText()
    {
        StartBattleText.SetActive(true);
    }

    public void HideStartBattleText()
    {
        StartBattleText.SetActive(false);
    }

    public void DisplayEndGamePanel(EndGameType endGameType)
    {
        // AllZombiesKilled means humans won; the continue prompt appears only for a campaign win,
        // so a campaign loss shows ZOMBIES WIN! with the reset prompt. Reads
        // CampaignManager.Instance, which must exist by then.
        string winnerText = endGameType == EndGameType.AllZombiesKilled ? "HUMANS WIN!" : "ZOMBIES WIN!";
        string nextText = CampaignManager.Instance.IsCampaign && endGameType == EndGameType.AllZombiesKilled
            ? "PRESS TAB TO CONTINUE THE CAMPAIGN"
            : "PRESS TAB TO RESET THE BATTLE";

        EndGameText.text = winnerText + "\n" + nextText;
        EndGamePanel.SetActive(true);
    }

    /// <summary>
    /// EndGameText keeps its last message; only visibility changes here.
    /// </summary>
    public void ResetEndGamePanel()
    {
        LoadingPanel.SetActive(false);
        StartBattleText.SetActive(false);
        EndGamePanel.SetActive(false);
    }
    #endregion Public Methods
}
