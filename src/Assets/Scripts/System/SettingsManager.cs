/*
 * Keeps each player setting in a public field and pushes it to the engine (FMOD buses, Screen,
 * QualitySettings, Application, the main camera's post-processing) through one setter per setting.
 * Awake publishes the Instance, keeps the object across scene loads and runs LoadSettings, which
 * sends each stored PlayerPrefs value, or its default, through those same setters. SaveAllSettings
 * writes the fields back under the same keys. Control bindings are handled apart: Start loads them
 * into the InputManager's action set, and SetControlBindings saves them at once. The reset methods
 * pass defaults through the setters, so they take effect immediately but are stored only by a
 * later SaveAllSettings, except the controls.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The player's settings: loaded from the PlayerPrefs at start, applied as soon as they are set, saved on demand.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static SettingsManager Instance;


    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);

        LoadSettings();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    /// <summary>
    /// Caps indexed by CurrentFPSCapIndex. The last entry, -1, is the default and sets
    /// Application.targetFrameRate to the platform's default rate.
    /// </summary>
    private readonly int[] _fpsCapValues = { 30, 60, 120, 144, -1 };

    [Header("Defaults")]
    public float DefaultRTSCameraTurnSpeed = 3f;
    public float DefaultRTSCameraZoomSpeed = 10f;
    public float DefaultVolumeMusic = 0.8f;
    public float DefaultVolumeFX = 1f;
    public bool DefaultFullScreen = true;
    public int DefaultVSync = 1;
    public PostProcessLayer.Antialiasing DefaultAntiAliasing = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;

    [HideInInspector]
    public float RTSCameraTurnSpeed;
    [HideInInspector]
    public float RTSCameraZoomSpeed;
    [HideInInspector]
    public float CurrentVolumeMusic;
    [HideInInspector]
    public float CurrentVolumeFX;
    [HideInInspector]
    public bool CurrentFullScreen;
    [HideInInspector]
    public int CurrentVSync;
    [HideInInspector]
    public int CurrentResolutionIndex;
    [HideInInspector]
    public PostProcessLayer.Antialiasing CurrentAntiAliasing;
    [HideInInspector]
    public int CurrentFPSCapIndex;

    /// <summary>
    /// Start runs after the Awake calls of the scene's objects, so InputManager.Instance is only
    /// read at that point.
    /// </summary>
    private void Start()
    {
        if (PlayerPrefs.HasKey("ControlBindings"))
        {
            InputManager.Instance.RTSCameraInputActionSet.Load(PlayerPrefs.GetString("ControlBindings"));
        }
    }

    public int[] GetFPSCapValues()
    {
        return _fpsCapValues;
    }

    #region Setters
    public void SetRTSCameraTurnSpeed(float value)
    {
        RTSCameraTurnSpeed = value;
    }

    public void SetRTSCameraZoomSpeed(float value)
    {
        RTSCameraZoomSpeed = value;
    }

    public void SetVolumeMusic(float value)
    {
        CurrentVolumeMusic = value;
        RuntimeManager.GetBus("bus:/Music").setVolume(value);
    }

    public void SetVolumeFX(float value)
    {
        CurrentVolumeFX = value;
        RuntimeManager.GetBus("bus:/FX").setVolume(value);
    }

    public void SetFullScreen(bool value)
    {
        CurrentFullScreen = value;
        Screen.fullScreen = value;
    }

    public void SetVSync(int value)
    {
        CurrentVSync = value;
        QualitySettings.vSyncCount = value;
    }

    public void SetResolutionFromIndex(int index)
    {
        // The stored index may not fit the current display's list. For example, index 12 with 8
        // resolutions becomes 7.
        CurrentResolutionIndex = Mathf.Clamp(index, 0, Screen.resolutions.Length - 1);
        Resolution resolution = Screen.resolutions[CurrentResolutionIndex];
        // This reads CurrentFullScreen, so SetFullScreen must run first. LoadSettings and
        // ResetVideoSettings both keep that order.
        Screen.SetResolution(resolution.width, resolution.height, CurrentFullScreen);
    }

    public void SetAntiAliasing(PostProcessLayer.Antialiasing value)
    {
        // The value is stored before the camera is looked up, so it is kept even when there is no
        // main camera or it has no PostProcessingCameraController.
        CurrentAntiAliasing = value;

        Camera mainCamera = Camera.main;
        PostProcessingCameraController postProcessingCameraController = mainCamera != null ? mainCamera.GetComponent<PostProcessingCameraController>() : null;
        if (postProcessingCameraController != null)
        {
            postProcessingCameraController.SetPostProcessSettings();
        }
    }

    public void SetFPSCapFromIndex(int index)
    {
        CurrentFPSCapIndex = index;
        // The index is not clamped here, so it must be from 0 to 4.
        Application.targetFrameRate = _fpsCapValues[index];
    }

    public void SetControlBindings()
    {
        // Unlike the other settings, bindings are written to disk immediately rather than waiting
        // for SaveAllSettings.
        PlayerPrefs.SetString("ControlBindings", InputManager.Instance.RTSCameraInputActionSet.Save());
        PlayerPrefs.Save();
    }
    #endregion Setters

    #region Reset
    public void ResetControlsSettings()
    {
        SetRTSCameraTurnSpeed(DefaultRTSCameraTurnSpeed);
        SetRTSCameraZoomSpeed(DefaultRTSCameraZoomSpeed);
        InputManager.Instance.RTSCameraInputActionSet.Reset();
        SetControlBindings();
    }

    public void ResetAudioSettings()
    {
        SetVolumeMusic(DefaultVolumeMusic);
        SetVolumeFX(DefaultVolumeFX);
    }

    public void ResetVideoSettings()
    {
        SetFullScreen(DefaultFullScreen);
        // The default resolution is the last entry of Screen.resolutions, the same default
        // LoadSettings uses.
        SetResolutionFromIndex(Screen.resolutions.Length - 1);
        SetVSync(DefaultVSync);
        SetAntiAliasing(DefaultAntiAliasing);
        SetFPSCapFromIndex(_fpsCapValues.Length - 1);
    }
    #endregion Reset

    #region Save Load
    public void SaveAllSettings()
    {
        PlayerPrefs.SetFloat("RTSCameraTurnSpeed", RTSCameraTurnSpeed);
        PlayerPrefs.SetFloat("RTSCameraZoomSpeed", RTSCameraZoomSpeed);
        PlayerPrefs.SetFloat("VolumeMusic", CurrentVolumeMusic);
        PlayerPrefs.SetFloat("VolumeFX", CurrentVolumeFX);
        PlayerPrefs.SetInt("FullScreen", CurrentFullScreen ? 1 : 0);
        PlayerPrefs.SetInt("VSync", CurrentVSync);
        PlayerPrefs.SetInt("ResolutionIndex", CurrentResolutionIndex);
        // The enum is stored as its integer and cast back in LoadSettings.
        PlayerPrefs.SetInt("AntiAliasing", (int)CurrentAntiAliasing);
        PlayerPrefs.SetInt("FPSCapIndex", CurrentFPSCapIndex);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each missing key falls back to its Default field. The order matters: full screen is set
    /// before the resolution, which reads it.
    /// </summary>
    private void LoadSettings()
    {
        SetRTSCameraTurnSpeed(PlayerPrefs.GetFloat("RTSCameraTurnSpeed", DefaultRTSCameraTurnSpeed));
        SetRTSCameraZoomSpeed(PlayerPrefs.GetFloat("RTSCameraZoomSpeed", DefaultRTSCameraZoomSpeed));
        SetVolumeMusic(PlayerPrefs.GetFloat("VolumeMusic", DefaultVolumeMusic));
        SetVolumeFX(PlayerPrefs.GetFloat("VolumeFX", DefaultVolumeFX));
        SetFullScreen(PlayerPrefs.GetInt("FullScreen", DefaultFullScreen ? 1 : 0) == 1);
        // This default depends on the display at load time, so it can differ between machines.
        SetResolutionFromIndex(PlayerPrefs.GetInt("ResolutionIndex", Screen.resolutions.Length - 1));
        SetVSync(PlayerPrefs.GetInt("VSync", DefaultVSync));
        SetAntiAliasing((PostProcessLayer.Antialiasing)PlayerPrefs.GetInt("AntiAliasing", (int)DefaultAntiAliasing));
        SetFPSCapFromIndex(PlayerPrefs.GetInt("FPSCapIndex", _fpsCapValues.Length - 1));
    }
    #endregion Save Load
}
