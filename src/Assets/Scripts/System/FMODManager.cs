/*
 * Plays the game's audio through FMOD Studio and stays alive across scene loads. Awake creates
 * five long-lived event instances for music and ambience, which the Play and Stop methods start
 * and stop; other code queues positional one-shots into SoundsToPlay, and Update drains that list
 * once per frame. Music paths are read only at Awake, while one-shot paths are read at each play,
 * so changing a music path afterwards has no effect.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class FMODManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static FMODManager Instance;


    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);

        InitMusics();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    [HideInInspector]
    public List<Sound3D> SoundsToPlay = new List<Sound3D>();

    [Header("Music")]
    public string MenuMusicEvent = "event:/Music/MU_Menu";
    public string BattleSetupLoopEvent = "event:/Music/MU_BattleSetup";
    public string BattleMusicEvent = "event:/Music/MU_Battle";
    public string BattlePreLoopEvent = "event:/Music/MU_BattlePreLoop";
    public string AmbienceLoopEvent = "event:/Ambience/AM_Battle";
    public string FightParameter = "Fight";

    [Header("Sounds")]
    public string EndBattleBoomEvent = "event:/2D/Battle/BT_EndBoom";
    public string BarricadeDestroyedEvent = "event:/3D/Barricades/BA_Destroyed";
    public string HumanFireEvent = "event:/3D/Humans/HU_Fire";
    public string MeleeHitEvent = "event:/3D/Melee/ME_Hit";
    public string ExplosionEvent = "event:/3D/Explosions/EX_Rocket";

    private EventInstance _menuMusic;
    private EventInstance _battleSetupLoop;
    private EventInstance _battleMusic;
    private EventInstance _battlePreLoop;
    private EventInstance _ambienceLoop;

    private void Update()
    {
        // Each queued Sound3D becomes a one-shot at its WorldPosition; Sound3D.UnitType is not
        // read. The list is cleared after the loop, so sounds queued after this Update play on the
        // next one.
        foreach (Sound3D sound in SoundsToPlay)
        {
            PlaySound(GetSoundEvent((E_SoundType)sound.SoundType), sound.WorldPosition);
        }

        SoundsToPlay.Clear();
    }

    public void PlaySound(string path, Vector3 position)
    {
        RuntimeManager.PlayOneShot(path, position);
    }

    public void PlayEndBattleBoom()
    {
        PlaySound(EndBattleBoomEvent, Vector3.zero);
    }

    #region Musics
    public void PlayMenuMusic()
    {
        _menuMusic.start();
    }

    public void StopMenuMusic()
    {
        _menuMusic.stop(STOP_MODE.ALLOWFADEOUT);
    }

    public void PlayBattleSetupLoop()
    {
        _battleSetupLoop.start();
    }

    /// <summary>
    /// Fight is reset to 0 before the start, so each battle begins with it cleared even if an
    /// earlier battle set it to 1.
    /// </summary>
    public void PlayBattleMusic()
    {
        _battleSetupLoop.stop(STOP_MODE.ALLOWFADEOUT);
        _battleMusic.setParameterByName(FightParameter, 0f);
        _battleMusic.start();
    }

    public void PlayBattlePreLoop()
    {
        _battlePreLoop.start();
    }

    /// <summary>
    /// The first fight moves the battle music from its pre-loop on to its fight part.
    /// </summary>
    public void NotifyFightStarted()
    {
        _battlePreLoop.stop(STOP_MODE.ALLOWFADEOUT);
        _battleMusic.setParameterByName(FightParameter, 1f);
    }

    /// <summary>
    /// Immediate mode cuts the sound at once, while fade-out lets FMOD play its release; the
    /// ambience and menu music are left untouched.
    /// </summary>
    public void StopBattleMusic(bool stopImmediate)
    {
        STOP_MODE stopMode = stopImmediate ? STOP_MODE.IMMEDIATE : STOP_MODE.ALLOWFADEOUT;
        _battleSetupLoop.stop(stopMode);
        _battlePreLoop.stop(stopMode);
        _battleMusic.stop(stopMode);
    }

    public void StartAmbienceLoop()
    {
        _ambienceLoop.start();
    }

    public void StopAmbienceLoop()
    {
        _ambienceLoop.stop(STOP_MODE.ALLOWFADEOUT);
    }
    #endregion Musics

    /// <summary>
    /// Each instance is created once and reused, so a start after a stop restarts the same event.
    /// </summary>
    private void InitMusics()
    {
        _menuMusic = RuntimeManager.CreateInstance(MenuMusicEvent);
        _battleSetupLoop = RuntimeManager.CreateInstance(BattleSetupLoopEvent);
        _battleMusic = RuntimeManager.CreateInstance(BattleMusicEvent);
        _battlePreLoop = RuntimeManager.CreateInstance(BattlePreLoopEvent);
        _ambienceLoop = RuntimeManager.CreateInstance(AmbienceLoopEvent);
    }

    private string GetSoundEvent(E_SoundType soundType)
    {
        // Values 0 to 2 map to their own events; 3 and any unknown value fall through to the
        // explosion event.
        switch (soundType)
        {
            case E_SoundType.BarricadeDestroyed:
                return BarricadeDestroyedEvent;
            case E_SoundType.HumanFire:
                return HumanFireEvent;
            case E_SoundType.MeleeHit:
                return MeleeHitEvent;
            default:
                return ExplosionEvent;
        }
    }
}
