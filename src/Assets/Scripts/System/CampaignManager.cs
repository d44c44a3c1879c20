/*
 * Tracks which campaign map is loaded and how far the player has unlocked, loading scenes by name
 * from the Maps array. It survives scene loads, and every map change first asks
 * BattleController.Instance, when one exists, to unload its world. Progression is stored in
 * PlayerPrefs as the highest unlocked map index, defaulting to 0.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CampaignManager : MonoBehaviour
{
    [Serializable]
    public class CampaignMap
    {
        public string DisplayName;
        public string SceneName;
    }

    #region Singleton
    [HideInInspector]
    public static CampaignManager Instance;


    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    private const string CampaignProgressionKey = "CampaignProgression";
    private const string MainMenuSceneName = "MainMenu";

    [HideInInspector]
    public bool IsCampaign;
    [HideInInspector]
    public bool ShouldShowCampaignCompleteWindow;

    public CampaignMap[] Maps;

    private int _currentMapIndex;

    public string GetMapDisplayName(int mapIndex)
    {
        return Maps[mapIndex].DisplayName;
    }

    public int GetCurrentMapIndex()
    {
        return _currentMapIndex;
    }

    /// <summary>
    /// The highest campaign map unlocked.
    /// </summary>
    public int GetCurrentCampaignProgression()
    {
        return PlayerPrefs.GetInt(CampaignProgressionKey, 0);
    }

    public void LoadMap(int mapIndex)
    {
        UnloadRunningBattle();

        // mapIndex must lie within Maps; _currentMapIndex is set before the scene load starts.
        _currentMapIndex = mapIndex;
        SceneManager.LoadScene(Maps[mapIndex].SceneName);
    }

    public void NextCampaignMap()
    {
        // With 3 maps and current index 1, next is 2: progression rises to 2 if lower, is saved,
        // and map 2 loads. From index 2, next is 3, so the campaign ends and the main menu loads
        // without saving progression.
        int nextMapIndex = _currentMapIndex + 1;

        if (nextMapIndex >= Maps.Length)
        {
            ShouldShowCampaignCompleteWindow = true;
            UnloadRunningBattle();
            SceneManager.LoadScene(MainMenuSceneName);
            return;
        }

        if (nextMapIndex > GetCurrentCampaignProgression())
        {
            PlayerPrefs.SetInt(CampaignProgressionKey, nextMapIndex);
            PlayerPrefs.Save();
        }

        LoadMap(nextMapIndex);
    }

    private void UnloadRunningBattle()
    {
        if (BattleController.Instance != null)
        {
            BattleController.Instance.UnloadWorld();
        }
    }
}
