/*
 * Drives the battle HUD side panels, an FPS readout and the tint of the speed-up control,
 * reachable through the static Instance. The panels start hidden in Start until
 * ShowHideBattleUI(true) is called. While they are shown, FixedUpdate refreshes the FPS text from
 * FPSManager at most once per cooldown. The speed-up label turns white or black from
 * TimeManager.CanSpeedUp, checked again on enable and whenever it is called.
 */
using UnityEngine;
using TMPro;

public class UIInBattleManager : MonoBehaviour
{
    #region Private Serialized Members
    /// <summary>
    /// Minimum real-time seconds between FPS text refreshes.
    /// </summary>
    [SerializeField] private float _showFPSCooldown = 1f;
    #endregion Private Serialized Members



    #region Private Members
    private bool _showUI;
    private float _lastTimeShowedFPS;
    #endregion Private Members



    #region Public Members
    [HideInInspector]
    public static UIInBattleManager Instance;

    public GameObject LeftPanel;
    public GameObject RightPanel;
    public TextMeshProUGUI TimeValueText;
    public TextMeshProUGUI FPSText;
    public TextMeshProUGUI SpeedUpTitle;
    public TextMeshProUGUI SpeedUpKey;
    #endregion Public Members



    #region Unity Methods
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        ShowHideBattleUI(false);
    }

    private void OnEnable()
    {
        UpdateTimeControlSpeedUpTitle();
    }

    private void FixedUpdate()
    {
        if (_showUI)
        {
            ShowFPSCount();
        }
    }
    #endregion Unity Methods



    #region Public Methods
    public void ShowHideBattleUI(bool show)
    {
        _showUI = show;
        RightPanel.SetActive(show);
        LeftPanel.SetActive(show);
    }

    public void UpdateTimeControlSpeedUpTitle()
    {
        // When TimeManager does not exist yet, the colors are left as they are.
        if (TimeManager.Instance != null)
        {
            if (TimeManager.Instance.CanSpeedUp)
            {
                SpeedUpTitle.color = Color.white;
                SpeedUpKey.color = Color.white;
            }
            else
            {
                SpeedUpTitle.color = Color.black;
                SpeedUpKey.color = Color.black;
            }
        }
    }

    private void ShowFPSCount()
    {
        // Unscaled time keeps the interval in real seconds whatever the game speed; with a
        // cooldown of 1, a refresh at 10.0 s allows the next only after 11.0 s, because the test
        // is strict.
        if (Time.unscaledTime - _lastTimeShowedFPS > _showFPSCooldown)
        {
            FPSText.text = FPSManager.Instance.FramesPerSecond + " FPS";
            _lastTimeShowedFPS = Time.unscaledTime;
        }
    }
    #endregion Public Methods
}
