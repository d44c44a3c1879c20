/*
 * Drives one battle from setup to end: Update polls input every frame and, depending on
 * BattleLoaded, BattleStarted and BattleEnded, starts the battle with Tab, changes time speed,
 * toggles cinema mode, tallies deaths or waits for Tab to reset. The expected order is
 * ReadyForBattle, then NotifyBattleLoaded, then StartBattle. After that, CheckDeaths drains the
 * three death queues into counters and calls TriggerEndGame once one side is wiped out. Resetting
 * returns the flags, counters and queues to the setup state and restarts the setup music. Other
 * managers are reached through their static Instance fields.
 */
using FMODUnity;
using System.Collections;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

public class BattleController : MonoBehaviour
{
    [HideInInspector]
    public static BattleController Instance;
    /// <summary>
    /// True while the battle UI is hidden by the C key; reset to false with the battle.
    /// </summary>
    private bool _cinemaMode;
    /// <summary>
    /// Remembers the last outcome, so a campaign Tab press can tell a win, which advances to the
    /// next map, from a loss, which replays the battle.
    /// </summary>
    private EndGameType _lastEndGameType;
    /// <summary>
    /// Real-time seconds between TriggerEndGame and the end panel, end sound and time freeze.
    /// </summary>
    private float _endGameUIPanelDisplayDelay = 1.5f;
    /// <summary>
    /// Kept so ResetBattleData can cancel a panel that is still waiting out its delay.
    /// </summary>
    private Coroutine _endGamePanelCoroutine;

    [HideInInspector]
    public bool GamePaused;
    [HideInInspector]
    public bool ShouldResetEntities;
    [HideInInspector]
    public bool BattleStarted;
    [HideInInspector]
    public bool BattleLoaded;
    [HideInInspector]
    public bool BattleEnded;

    /// <summary>
    /// CheckDeaths compares dead against spawned for humans and for zombies, and ResetBattleData
    /// zeroes all six counters.
    /// </summary>
    public int NbHumansSpawned = 0;
    public int NbZombiesSpawned = 0;
    public int NbHumansDead = 0;
    public int NbZombiesDead = 0;
    public int NbBarricadesSpawned = 0;
    public int NbBarricadesDead = 0;
    [HideInInspector]
    public NativeQueue<int> ZombieDeathQueue;
    [HideInInspector]
    public NativeQueue<int> HumanDeathQueue;
    [HideInInspector]
    public NativeQueue<int> BarricadesDeathQueue;

    /// <summary>
    /// Starts as BattleSetup in Awake, becomes Battle in ReadyForBattle and returns to BattleSetup
    /// on reset; ResumeGame and FlyCamera both read it.
    /// </summary>
    public GameState GameState;

    [HideInInspector]
    public bool FightStarted;

    [Header("Campaign")]
    public int CampaignBudget;

    #region MonoBehaviour Implementation

    private void Awake()
    {
        Instance = this;
        GameState = GameState.BattleSetup;
    }

    private void Update()
    {
        // Pause input is read in every state. The two Tab handlers never compete, because start
        // only runs before BattleStarted and reset only after BattleEnded.
        ManagePauseButtonPress();
        if (BattleStarted)
        {
            if (!BattleEnded)
            {
                ManageTimeControl();
            }
            ManageCinemaMode();

            // Once the battle has ended, deaths are no longer counted, so CheckDeaths cannot
            // trigger the end a second time.
            if (BattleEnded)
            {
                ManagePressTabToReset();
            }
            else
            {
                CheckDeaths();
            }
        }
        else if (BattleLoaded)
        {
            ManagePressTabToStartBattle();
        }
    }

    private void OnDestroy()
    {
        // Stops the ambience loop that StartBattle began, before the static reference is dropped.
        FMODManager.Instance.StopAmbienceLoop();
        Instance = null;
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Confined;

        StopMenuMusic();

        StartSetupMusic();
    }

    #endregion MonoBehaviour Implementation

    #region PauseGame handling

    /// <summary>
    /// When the click is pressed during battle
    /// </summary>
    public void PauseGame()
    {
        TimeManager.Instance.SetGlobalPause();
        GamePaused = true;
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
        MenuManager.Instance.OpenMenu(MenuType.Pause);

        // Resyncs the fly camera's target position and rotation to where it is now. FlyCamera
        // skips its update while GamePaused, so on resume it does not glide toward a stale target.
        Camera.main.GetComponent<FlyCamera>().ClearCameraInertia();
    }

    /// <summary>
    /// When the resume button is clicked during battle
    /// </summary>
    public void ResumeGame()
    {
        TimeManager.Instance.UnsetGlobalPause();
        GamePaused = false;
        // The cursor is only locked and hidden during the battle itself.
        if (GameState == GameState.BattleSetup)
        {
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        MenuManager.Instance.CloseMenu();
    }

    #endregion PauseGame handling

    #region Reset Game Handling

    /// <summary>
    /// Fired when the Restart battle button is clicked
    /// </summary>
    public void RestartGameFromPauseMenu()
    {
        BattleEnded = true;
        // ResetBattleData sets BattleEnded back to false and GameState to BattleSetup, so the
        // following ResumeGame leaves the cursor confined and visible.
        ResetBattle();
        ResumeGame();
    }

    #endregion Reset Game Handling

    public void UnloadWorld()
    {
        StopBattleMusic(true);

        // Scheduled jobs are completed first; then the universal query destroys every entity in
        // the active world.
        World.Active.EntityManager.CompleteAllJobs();

        // These flags make Update skip all battle handling after the unload.
        BattleEnded = true;
        BattleStarted = false;
        World.Active.EntityManager.DestroyEntity(World.Active.EntityManager.UniversalQuery);
    }

    #region BattleFlow

    public void ReadyForBattle()
    {
        // The guard makes repeated calls do nothing once the battle is running.
        if (!BattleStarted)
        {
            // Switching to Battle changes FlyCamera: rotation no longer needs the rotate action
            // held, and strafing is no longer flattened onto the ground plane.
            GameState = GameState.Battle;
            UIBabyPositionManager.Instance.HideBabyUI();
            UIBattleSetupManager.Instance.HideBattleSetupUI();
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            // The loading display stays until NotifyBattleLoaded hides it.
            UIEndGamePanelManager.Instance.DisplayBattleLoading();
            FindObjectOfType<BabyController>().InitBabyForBattle();
            PathfindingManager.Instance.InitPathfindingForBattle();
        }
    }

    public void NotifyBattleLoaded()
    {
        UIEndGamePanelManager.Instance.HideBattleLoading();
        UIEndGamePanelManager.Instance.DisplayStartBattleText();
        // Setting this flag is what makes Update start checking for Tab to begin the battle.
        BattleLoaded = true;
    }

    public void StartBattle()
    {
        if (!BattleStarted)
        {
            BattleStarted = true;

            UIEndGamePanelManager.Instance.HideStartBattleText();
            UIInBattleManager.Instance.ShowHideBattleUI(true);
            FMODManager.Instance.PlaySound("event:/2D/Battle/BT_Begin", Vector3.zero);
            StartBattleMusic();
            FMODManager.Instance.StartAmbienceLoop();
        }
    }

    public void TriggerEndGame(EndGameType endGameType)
    {
        BattleEnded = true;
        // BattleEnded is already true, so from the next Update deaths are not counted and time
        // speed keys are ignored while the coroutine waits.
        _endGamePanelCoroutine = StartCoroutine(DisplayEndGamePanelCoroutine(endGameType));
        _lastEndGameType = endGameType;
    }

    private void ManagePauseButtonPress()
    {
        // Each null check short-circuits the next, so no input is read before the InputManager and
        // its action set exist.
        if (InputManager.Instance != null && InputManager.Instance.RTSCameraInputActionSet != null && InputManager.Instance.RTSCameraInputActionSet.Pause.WasPressed)
        {
            if (!GamePaused)
            {
                PauseGame();
            }
            else if (MenuManager.Instance.CurrentMenuType == MenuType.Pause)
            {
                ResumeGame();
            }
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
        }
    }

    private void ResetBattleData()
    {
        // Without this, a panel still in its delay would appear, freeze time and stop the music
        // over the freshly reset setup.
        if (_endGamePanelCoroutine != null)
        {
            StopCoroutine(_endGamePanelCoroutine);
        }
        CameraManager.Instance.InitCameraPosition();
        BattleEnded = false;
        BattleStarted = false;
        BattleLoaded = false;
        // Left set for other code to read; this class never clears it.
        ShouldResetEntities = true;
        BabyController babyController = FindObjectOfType<BabyController>();
        if (babyController != null)
        {
            babyController.ResetBaby();
        }

        // Each queue is only cleared when allocated; this class never creates the queues itself.
        if (ZombieDeathQueue.IsCreated)
        {
            ZombieDeathQueue.Clear();
        }
        if (HumanDeathQueue.IsCreated)
        {
            HumanDeathQueue.Clear();
        }
        if (BarricadesDeathQueue.IsCreated)
        {
            BarricadesDeathQueue.Clear();
        }

        NbHumansSpawned = 0;
        NbZombiesSpawned = 0;
        NbHumansDead = 0;
        NbZombiesDead = 0;
        NbBarricadesSpawned = 0;
        NbBarricadesDead = 0;

        SpawnManager.Instance.ResetBattle();
        TimeManager.Instance.ResetNormalTimeSpeed();
        UIInBattleManager.Instance.ShowHideBattleUI(false);
        _cinemaMode = false;
        UIEndGamePanelManager.Instance.ResetEndGamePanel();
        UIBattleSetupManager.Instance.ShowBattleSetupUI();
        // The baby UI is positioned after ResetBaby, so it uses the reset position.
        if (babyController != null)
        {
            UIBabyPositionManager.Instance.ShowBabyUI(babyController.transform.position);
        }
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
        GameState = GameState.BattleSetup;
    }

    private void ResetBattle()
    {
        FMODManager.Instance.StopAmbienceLoop();
        bool musicPaused;
        // The paused state of the Music bus decides the stop mode: if the bus is paused, the
        // battle music is stopped immediately.
        RuntimeManager.GetBus("bus:/Music").getPaused(out musicPaused);
        StopBattleMusic(musicPaused);
        StartSetupMusic();

        FightStarted = false;

        ResetBattleData();
    }

    private void ManagePressTabToReset()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
            // Only a campaign win advances. A campaign loss and every non-campaign end replay the
            // same battle through ResetBattle.
            if (CampaignManager.Instance.IsCampaign)
            {
                if (_lastEndGameType == EndGameType.AllZombiesKilled)
                {
                    CampaignManager.Instance.NextCampaignMap();
                }
                else
                {
                    ResetBattle();
                }
            }
            else
            {
                ResetBattle();
            }
        }
    }

    private void ManagePressTabToStartBattle()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            StartBattle();
        }
    }

    #endregion BattleFlow

    #region TimeManagement

    /// <summary>
    /// Control Time Speed during battle
    /// 1 to decrease speed, 2 to increase speed
    /// </summary>
    private void ManageTimeControl()
    {
        // With else if, only one key takes effect per frame, and 1 wins if both are pressed.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            TimeManager.Instance.DecreaseTimeSpeed();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            TimeManager.Instance.IncreaseTimeSpeed();
        }
    }

    #endregion TimeManagement

    #region Camera handling

    private void ManageCinemaMode()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            // The battle UI is visible exactly when cinema mode is off.
            _cinemaMode = !_cinemaMode;
            UIInBattleManager.Instance.ShowHideBattleUI(!_cinemaMode);
            FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
        }
    }

    #endregion Camera handling

    #region Battle Victory Handling

    /// <summary>
    /// Check after the death of each unit if we have a winner depending of the rest of the entities in the fight
    /// </summary>
    private void CheckDeaths()
    {
        // Nothing is counted until both sides have spawned, which also stops 0 >= 0 from ending an
        // empty battle at once.
        if (NbZombiesSpawned > 0 &&
            NbHumansSpawned > 0)
        {
            if (ZombieDeathQueue.IsCreated && HumanDeathQueue.IsCreated && BarricadesDeathQueue.IsCreated)
            {
                // Completing all jobs first means none is still writing into the queues while they
                // are drained here.
                World.Active.EntityManager.CompleteAllJobs();
                while (ZombieDeathQueue.Count > 0)
                {
                    ZombieDeathQueue.Dequeue();
                    NbZombiesDead++;
                }
                while (HumanDeathQueue.Count > 0)
                {
                    HumanDeathQueue.Dequeue();
                    NbHumansDead++;
                }
                while (BarricadesDeathQueue.Count > 0)
                {
                    BarricadesDeathQueue.Dequeue();
                    NbBarricadesDead++;
                }
            }

            // Zombies are checked first, so if both sides are wiped out in the same frame the
            // result is AllZombiesKilled. Example: 20 zombies spawned, 17 already counted and 3
            // entries queued gives 20 >= 20, which is a win.
            if (NbZombiesDead >= NbZombiesSpawned)
            {
                TriggerEndGame(EndGameType.AllZombiesKilled);
            }
            else if (NbHumansDead >= NbHumansSpawned)
            {
                TriggerEndGame(EndGameType.AllHumansKilled);
            }
        }
    }

    #endregion Battle Victory Handling

    #region End Game Display

    private IEnumerator DisplayEndGamePanelCoroutine(EndGameType endGameType)
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the 1.5 s delay is the same whatever
        // speed the battle runs at.
        yield return new WaitForSecondsRealtime(_endGameUIPanelDisplayDelay);
        StartEndBattleBoom();
        // Passing false means the battle music is not stopped immediately, unlike the unload and
        // paused-bus cases.
        StopBattleMusic(false);
        TimeManager.Instance.FreezeTimeBattleEnd();
        FMODManager.Instance.StopAmbienceLoop();
        UIEndGamePanelManager.Instance.DisplayEndGamePanel(endGameType);
    }

    #endregion End Game Display

    #region FMODManagement

    private void StopMenuMusic()
    {
        FMODManager.Instance.StopMenuMusic();
    }

    private void StopBattleMusic(bool stopImmediate)
    {
        FMODManager.Instance.StopBattleMusic(stopImmediate);
    }

    private void StartEndBattleBoom()
    {
        FMODManager.Instance.PlayEndBattleBoom();
    }

    private void StartSetupMusic()
    {
        StartCoroutine(StartSetupMusicCoroutine());
    }

    private void StartBattleMusic()
    {
        FMODManager.Instance.PlayBattleMusic();
        FMODManager.Instance.PlayBattlePreLoop();
    }

    private IEnumerator StartSetupMusicCoroutine()
    {
        // The Music bus is unmuted 0.1 s after the call, and the setup loop starts 0.1 s after
        // that, both in real time.
        yield return new WaitForSecondsRealtime(0.1f);
        RuntimeManager.GetBus("bus:/Music").setMute(false);
        yield return new WaitForSecondsRealtime(0.1f);
        FMODManager.Instance.PlayBattleSetupLoop();
    }

    #endregion FMODManagement
}
