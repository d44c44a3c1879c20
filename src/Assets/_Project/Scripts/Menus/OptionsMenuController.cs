/*
 * An options menu that copies values from SettingsManager into its sliders, toggles and dropdowns,
 * and writes each user change back through SettingsManager's setters. Start fills the dropdown
 * option lists before it sets their selected indices, and only then attaches the change listeners.
 * Each change handler also plays a throttled UI sound. The static Instance exists only while the
 * menu object lives. Back saves all settings and closes the menu through MenuManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class OptionsMenuController : MenuController
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no options menu exists.
    /// </summary>
    [HideInInspector]
    public static OptionsMenuController Instance;

    [HideInInspector]
    public bool ControlsListeningForBinding;
    
    /// <summary>
    /// Unscaled time of the last feedback sound. PlaySettingSound compares against it to throttle.
    /// It starts at 0.
    /// </summary>
    private float _lastTimePlayedSound;

    [Header("Controls")]
    public SettingSlider CameraTurnSpeedSlider;
    public SettingSlider CameraZoomSpeedSlider;
    /// <summary>
    /// Each entry refreshes its own display in InitControlsDisplay.
    /// </summary>
    public KeyBindingController[] KeyBindings;

    [Header("Audio")]
    public SettingSlider MusicSlider;
    public SettingSlider FXSlider;

    [Header("Video")]
    public Toggle FullscreenToggle;
    public TMP_Dropdown ResolutionDropdown;
    public TMP_Dropdown AntiAliasingDropdown;
    public Toggle VSyncToggle;
    public TMP_Dropdown FPSCapDropdown;
    
    [Header("PauseBG")]
    public GameObject PauseBGImage;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// The pause background is shown only when a BattleController instance exists. Display comes
    /// before listeners, so the initial values do not run the handlers or play sounds.
    /// </summary>
    void Start()
    {
        if (BattleController.Instance != null)
        {
            PauseBGImage.SetActive(true);
        }
        else
        {
            PauseBGImage.SetActive(false);
        }
        
        InitDisplay();
        InitListeners();
    }

    /// <summary>
    /// Saves every category through SettingsManager before closing the menu.
    /// </summary>
    public void Back()
    {
        SettingsManager.Instance.SaveAllSettings();
        MenuManager.Instance.CloseMenu();
    }
    
    /// <summary>
    /// The reset methods reset one category and redraw only that category. Listeners are already
    /// attached here, so a toggle or dropdown whose value changes fires its handler. That handler
    /// writes the reset value back and may play the sound.
    /// </summary>
    public void ResetSettingsControls()
    {
        SettingsManager.Instance.ResetControlsSettings();
        InitControlsDisplay();
    }
    
    public void ResetSettingsVideo()
    {
        SettingsManager.Instance.ResetVideoSettings();
        InitVideoDisplay();
    }
    
    public void ResetSettingsAudio()
    {
        SettingsManager.Instance.ResetAudioSettings();
        InitAudioDisplay();
    }

    #region Init Display

    /// <summary>
    /// Dropdown options must exist before InitVideoDisplay assigns indices. An index set on an
    /// empty dropdown would not select the saved entry.
    /// </summary>
    private void InitDisplay()
    {
        InitControlsDisplay();
        InitAudioDisplay();
        InitVideoDropdowns();
        InitVideoDisplay();
    }

    private void InitControlsDisplay()
    {
        CameraTurnSpeedSlider.InitValue(SettingsManager.Instance.RTSCameraTurnSpeed);
        CameraZoomSpeedSlider.InitValue(SettingsManager.Instance.RTSCameraZoomSpeed);

        foreach (KeyBindingController keyBinding in KeyBindings)
        {
            keyBinding.RefreshValueDisplay();
        }
    }

    private void InitVideoDisplay()
    {
        FullscreenToggle.isOn = SettingsManager.Instance.CurrentFullScreen;
        // VSync is stored as an int. Only 1 turns the toggle on, so a value of 2 would show it
        // off.
        VSyncToggle.isOn = SettingsManager.Instance.CurrentVSync == 1;
        // The index refers to the Screen.resolutions order that InitResolutionDropDown uses for
        // the options.
        ResolutionDropdown.value = SettingsManager.Instance.CurrentResolutionIndex;
        // The enum is cast to an int. This matches the dropdown position because the anti-aliasing
        // options are added for enum values 0 to 3 in order.
        AntiAliasingDropdown.value = (int) SettingsManager.Instance.CurrentAntiAliasing;
        // The index refers to the array returned by GetFPSCapValues, which is also the order used
        // to build the options.
        FPSCapDropdown.value = SettingsManager.Instance.CurrentFPSCapIndex;
    }

    private void InitAudioDisplay()
    {
        MusicSlider.InitValue(SettingsManager.Instance.CurrentVolumeMusic);
        FXSlider.InitValue(SettingsManager.Instance.CurrentVolumeFX);
    }
    
    #endregion

    #region Dropdowns

    private void InitVideoDropdowns()
    {
        InitResolutionDropDown();
        InitAntialiasingDropDown();
        InitFPSCapDropDown();
    }

    private void InitResolutionDropDown()
    {
        ResolutionDropdown.ClearOptions();

        // Adds one option per Screen.resolutions entry in the same order. Option i therefore
        // stands for Screen.resolutions[i], which is the index passed to SetResolutionFromIndex.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            ResolutionDropdown.options.Add(new TMP_Dropdown.OptionData(Screen.resolutions[i].ToString()));
        }
    }

    private void InitAntialiasingDropDown()
    {
        AntiAliasingDropdown.ClearOptions();

        // Casts 0 to 3 to the enum, giving four entries labelled by GetAntialiasingShortString.
        for (int i = 0; i < 4; i++)
        {
            string antialiasString = GetAntialiasingShortString((PostProcessLayer.Antialiasing) i);
            AntiAliasingDropdown.options.Add(new TMP_Dropdown.OptionData(antialiasString));
        }
    }

    private void InitFPSCapDropDown()
    {
        FPSCapDropdown.ClearOptions();

        // GetFPSCapValues is called on every pass. A cap of -1 is labelled None, and any other cap
        // shows its number, for example 60.
        for (int i = 0; i < SettingsManager.Instance.GetFPSCapValues().Length; i++)
        {
            int fps = SettingsManager.Instance.GetFPSCapValues()[i];
            string fpsStr = fps == -1 ? "None" : fps.ToString();
            FPSCapDropdown.options.Add(new TMP_Dropdown.OptionData(fpsStr));
        }
    }
    
    #endregion

    #region Change Settings

    private void InitListeners()
    {
        InitControlsListeners();
        InitAudioListeners();
        InitVideoListeners();
    }
    
    private void InitControlsListeners()
    {
        // The listeners go on the inner Slider of each SettingSlider, so they fire for every value
        // change while dragging.
        CameraTurnSpeedSlider.Slider.onValueChanged.AddListener(OnCameraTurnSpeedValueChanged);
        CameraZoomSpeedSlider.Slider.onValueChanged.AddListener(OnCameraZoomSpeedValueChanged);
    }
    
    private void InitAudioListeners()
    {
        MusicSlider.Slider.onValueChanged.AddListener(OnMusicVolumeValueChanged);
        FXSlider.Slider.onValueChanged.AddListener(OnFXVolumeValueChanged);
    }
    
    private void InitVideoListeners()
    {
        FullscreenToggle.onValueChanged.AddListener(OnFullscreenValueChanged);
        VSyncToggle.onValueChanged.AddListener(OnVSyncValueChanged);
        ResolutionDropdown.onValueChanged.AddListener(OnResolutionValueChanged);
        AntiAliasingDropdown.onValueChanged.AddListener(OnAntialiasingValueChanged);
        FPSCapDropdown.onValueChanged.AddListener(OnFPSCapValueChanged);
    }

    private void OnCameraTurnSpeedValueChanged(float value)
    {
        SettingsManager.Instance.SetRTSCameraTurnSpeed(value);
        PlaySettingSound();
    }

    private void OnCameraZoomSpeedValueChanged(float value)
    {
        SettingsManager.Instance.SetRTSCameraZoomSpeed(value);
        PlaySettingSound();
    }

    private void OnMusicVolumeValueChanged(float value)
    {
        SettingsManager.Instance.SetVolumeMusic(value);
        PlaySettingSound();
    }

    private void OnFXVolumeValueChanged(float value)
    {
        SettingsManager.Instance.SetVolumeFX(value);
        PlaySettingSound();
    }

    private void OnFullscreenValueChanged(bool value)
    {
        SettingsManager.Instance.SetFullScreen(value);
        PlaySettingSound();
    }

    private void OnVSyncValueChanged(bool value)
    {
        // Maps the toggle to 1 or 0, the same encoding InitVideoDisplay reads back.
        SettingsManager.Instance.SetVSync(value ? 1 : 0);
        PlaySettingSound();
    }

    private void OnResolutionValueChanged(int index)
    {
        SettingsManager.Instance.SetResolutionFromIndex(index);
        PlaySettingSound();
    }

    private void OnAntialiasingValueChanged(int index)
    {
        // Converts the dropdown index back to the enum. This works because the entries were added
        // in enum order from 0 to 3.
        SettingsManager.Instance.SetAntiAliasing((PostProcessLayer.Antialiasing)index);
        PlaySettingSound();
    }

    private void OnFPSCapValueChanged(int index)
    {
        SettingsManager.Instance.SetFPSCapFromIndex(index);
        PlaySettingSound();
    }

    /// <summary>
    /// Returns a short label for the four known modes. Any other value falls back to the enum's own
    /// name.
    /// </summary>
    private string GetAntialiasingShortString(PostProcessLayer.Antialiasing value)
    {
        string displayString = value.ToString();

        switch (value)
        {
            case PostProcessLayer.Antialiasing.None:
            {
                displayString = "None";
                break;
            }
            case PostProcessLayer.Antialiasing.FastApproximateAntialiasing:
            {
                displayString = "FXAA";
                break;
            }
            case PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing:
            {
                displayString = "SMAA";
                break;
            }
            case PostProcessLayer.Antialiasing.TemporalAntialiasing:
            {
                displayString = "Temporal AA";
                break;
            }
        }

        return displayString;
    }

    /// <summary>
    /// Plays at most one sound every 0.075 seconds of unscaled time, so a dragged slider does not
    /// stack sounds. Unscaled time also works while the game's time scale is 0. For example, with
    /// the last sound at 10.00, a change at 10.05 is silent, while one at 10.08 plays and stores
    /// 10.08.
    /// </summary>
    private void PlaySettingSound()
    {
        if (Time.unscaledTime - _lastTimePlayedSound > 0.075f)
        {
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
            _lastTimePlayedSound = Time.unscaledTime;
        }
    }
    
    #endregion
}
