/*
 * Drives the main, loading, sandbox, campaign, pause and options menus through simulated clicks,
 * key presses and frame steps, and checks what each shows and changes. Each test starts from the
 * main menu that GameTest sets up, and uses its helpers to open maps, place units and start
 * battles. The option tests also restart the program on the same PlayerPrefs file to check which
 * settings were saved. Widget fetches a named object's component, so tests set slider, toggle and
 * dropdown values directly instead of dragging them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    private static T Widget<T>(string name) => Player.Find(name).GetComponent<T>();

    [Fact]
    public void TheMainMenuOpensAndClosesItsMenus()
    {
        Assert.Equal(MenuType.Main, MenuManager.Instance.CurrentMenuType);
        Assert.Equal(Application.version, Player.Text("VersionText"));

        Player.Click("CampaignButton");
        Assert.Equal(MenuType.Campaign, MenuManager.Instance.CurrentMenuType);
        Assert.True(CampaignManager.Instance.IsCampaign);
        Player.Click("CampaignBackButton");
        Engine.Step();
        Assert.Equal(MenuType.Main, MenuManager.Instance.CurrentMenuType);
        // The campaign back button must be hidden once its menu has closed.
        Assert.False(Player.IsShown("CampaignBackButton"));

        Player.Click("SandboxButton");
        Assert.Equal(MenuType.Sandbox, MenuManager.Instance.CurrentMenuType);
        // Opening the sandbox clears the campaign flag that the campaign menu set above, and hides
        // the main menu buttons.
        Assert.False(CampaignManager.Instance.IsCampaign);
        Assert.False(Player.IsShown("CampaignButton"));
        Player.Click("SandboxBackButton");

        Player.Click("OptionsButton");
        Assert.Equal(MenuType.Options, MenuManager.Instance.CurrentMenuType);
        Player.Click("OptionsBackButton");
        Engine.Step();
        Assert.Equal(MenuType.Main, MenuManager.Instance.CurrentMenuType);

        // Exit is checked through the engine's quit flag, which must stay false until the click.
        Assert.False(Engine.QuitRequested);
        Player.Click("ExitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TheLoadingMenuCyclesItsDots()
    {
        // Traced: one frame after opening shows one dot, 32 frames show two, 62 show three and 92
        // show one again, so the dots advance about every 30 frames and wrap after three.
        MenuManager.Instance.OpenMenu(MenuType.Loading);
        Engine.Step();
        Assert.Equal("LOADING .  ", Player.Text("LoadingText"));
        Engine.Steps(31);
        Assert.Equal("LOADING .. ", Player.Text("LoadingText"));
        Engine.Steps(30);
        Assert.Equal("LOADING ...", Player.Text("LoadingText"));
        Engine.Steps(30);
        Assert.Equal("LOADING .  ", Player.Text("LoadingText"));
    }

    [Fact]
    public void TheSandboxMenuListsTheMapsAndLoadsTheOneClicked()
    {
        Player.Click("SandboxButton");
        // Map buttons are labelled in index order, map 0 Suburbs and map 1 Downtown; one step
        // after the click the chosen scene is active and a battle controller exists.
        Assert.Equal("Suburbs", Player.Text("SandboxMap0Text"));
        Assert.Equal("Downtown", Player.Text("SandboxMap1Text"));
        Player.Click("SandboxMap1");
        Engine.Step();
        Assert.Equal("Map_Downtown", Engine.ActiveScene);
        Assert.NotNull(BattleController.Instance);
    }

    [Fact]
    public void TheCampaignMenuDisablesTheMapsNotReachedYet()
    {
        Player.Click("CampaignButton");
        // With no saved progression only map 0 is interactable, and clicking the disabled map 1
        // must leave the main menu scene in place.
        Assert.True(Widget<Button>("CampaignMap0").interactable);
        Assert.False(Widget<Button>("CampaignMap1").interactable);
        Player.Click("CampaignMap1");
        Engine.Step();
        Assert.Equal("MainMenu", Engine.ActiveScene);
    }

    [Fact]
    public void TheMapSelectorOfABattleLoadsAnotherMapAndUnloadsTheWorld()
    {
        OpenSandboxMap();
        Place("Humans", "H_Melee_Baseball", (258, 250));
        // The selector panel starts folded; opening it turns the unfold icon to 180 degrees and
        // highlights the map in play.
        Assert.False(Player.IsShown("MapSelectorPanel"));
        Player.Click("MapSelectorButton");
        Assert.True(Player.IsShown("MapSelectorPanel"));
        Assert.Equal(180f, Player.Find("UnfoldIcon").transform.localRotation.eulerAngles.z, 2);
        Assert.True(Widget<SelectableButton>("MapSelectorMap0").IsSelected);

        // Choosing the map already loaded keeps the same scene and the one human placed before.
        Player.Click("MapSelectorMap0");
        Engine.Step();
        Assert.Equal("Map_Suburbs", Engine.ActiveScene);
        Assert.Single(Humans);

        // Choosing another map empties the entity world at once; the next step loads the new scene
        // and records map index 1.
        Player.Click("MapSelectorMap1");
        Assert.Equal(0, Entities.EntityCount);
        Engine.Step();
        Assert.Equal("Map_Downtown", Engine.ActiveScene);
        Assert.Equal(1, CampaignManager.Instance.GetCurrentMapIndex());
        // Reopened on the new map, the panel highlights map 1.
        Player.Click("MapSelectorButton");
        Assert.True(Player.IsShown("MapSelectorPanel"));
        Assert.True(Widget<SelectableButton>("MapSelectorMap1").IsSelected);
    }

    [Fact]
    public void AfterAMapChangeInSetupTheNewMapsBattleIsPlayedToItsEnd()
    {
        OpenSandboxMap();
        Player.Click("MapSelectorButton");
        Player.Click("MapSelectorMap1");
        Engine.Steps(2);

        // The second map's wall (x 240 to 252, z 250 to 252) hides the first zombie from the first revolver.
        Place("Baby", "Baby", (258, 262));
        // The revolver at x 246 and the hobo at x 246 stand on either side of that wall, while the
        // pair at x 262 have nothing between them.
        Place("Humans", "H_Ranged_Revolver", (246, 254), (262, 255));
        Place("Zombies", "Z_Walker_Hobo", (246, 247), (262, 248));
        StartBattle();
        Engine.Steps(3);
        // Three frames in, the leftmost human by x, the revolver at 246, has no target, shown as
        // index -1.
        Assert.Equal(-1, Get<TargetData>(Humans.OrderBy(h => Get<UnitTransformData>(h).Position.x).First()).TargetEntityIndex);

        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        // Both hobos must die before the end panel, so the behind-wall pair still met.
        Assert.Equal(2, BattleController.Instance.NbZombiesDead);
    }

    [Fact]
    public void OptionsApplyAtOnceAndBackSavesThemForTheNextStart()
    {
        // Settings are reached here from the pause menu inside a battle, with the pause background
        // showing behind them.
        OpenSandboxMap();
        Player.Press(KeyCode.Escape);
        Player.Click("SettingsButton");
        Engine.Step();
        Assert.True(Player.IsShown("PauseBGImage"));

        // Each value set here must apply at once: the asserts below read the live settings, audio
        // buses, screen, vsync, camera and frame rate before anything is saved.
        Widget<Slider>("CameraTurnSpeedSlider").value = 5f;
        Widget<Slider>("CameraZoomSpeedSlider").value = 20f;
        Widget<Slider>("MusicSlider").value = 0.25f;
        Widget<Slider>("FXSlider").value = 0.5f;
        Widget<Toggle>("FullscreenToggle").isOn = false;
        Widget<Toggle>("VSyncToggle").isOn = false;
        Widget<TMPro.TMP_Dropdown>("ResolutionDropdown").value = 0;
        // The anti-aliasing dropdown index is the enum value cast to int, so the dropdown order
        // must follow PostProcessLayer.Antialiasing.
        Widget<TMPro.TMP_Dropdown>("AntiAliasingDropdown").value = (int)PostProcessLayer.Antialiasing.TemporalAntialiasing;
        // FPS cap index 0 is the 30 frame cap, as the targetFrameRate assert and the option text
        // read after the restart both show.
        Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").value = 0;

        Assert.Equal("5", Player.Text("CameraTurnSpeedSliderValue"));
        Assert.Equal(5f, SettingsManager.Instance.RTSCameraTurnSpeed);
        Assert.Equal(20f, SettingsManager.Instance.RTSCameraZoomSpeed);
        Assert.Equal(0.25f, FMODUnity.RuntimeManager.GetBus("bus:/Music").Volume);
        Assert.Equal(0.5f, FMODUnity.RuntimeManager.GetBus("bus:/FX").Volume);
        Assert.False(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // Resolution index 0 gives a screen width of 1280 on this display.
        Assert.Equal(1280, Screen.width);
        Assert.Equal(PostProcessLayer.Antialiasing.TemporalAntialiasing, Camera.main.GetComponent<PostProcessLayer>().antialiasingMode);
        Assert.Equal(30, Application.targetFrameRate);

        // Back saves the options and returns to the pause menu they were opened from, not the main
        // menu.
        Player.Click("OptionsBackButton");
        Engine.Step();
        Assert.Equal(MenuType.Pause, MenuManager.Instance.CurrentMenuType);
        Player.Click("ResumeButton");
        SetUpSmallBattle();
        StartBattle();
        // With the 30 cap, 90 frames into the battle the counter reads 30 or 31 FPS.
        Engine.Steps(90);
        Assert.Matches("^(30|31) FPS$", Player.Text("FPSText"));

        // After a restart on the same PlayerPrefs file, the saved values load into the settings
        // and back into the widgets when the options open.
        Restart();
        Assert.Equal(5f, SettingsManager.Instance.RTSCameraTurnSpeed);
        Assert.Equal(0.25f, FMODUnity.RuntimeManager.GetBus("bus:/Music").Volume);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(30, Application.targetFrameRate);
        Player.Click("OptionsButton");
        Engine.Step();
        Assert.Equal(5f, Widget<Slider>("CameraTurnSpeedSlider").value);
        Assert.Equal(0, Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").value);
        Assert.Equal("30", Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").options[0].text);

        // A resolution saved on a larger display falls back to this one's largest; the settings after it still load.
        PlayerPrefs.SetInt("ResolutionIndex", Screen.resolutions.Length);
        PlayerPrefs.Save();
        Restart();
        Assert.Equal(Screen.resolutions.Length - 1, SettingsManager.Instance.CurrentResolutionIndex);
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void OptionsNotSavedAreLostAtTheNextStart()
    {
        Player.Click("OptionsButton");
        Engine.Step();
        // The slider changes without Back, so nothing is saved and the restart brings back the
        // music default of 0.8.
        Widget<Slider>("MusicSlider").value = 0.1f;
        Restart();
        Assert.Equal(0.8f, SettingsManager.Instance.CurrentVolumeMusic);
    }

    [Fact]
    public void EachResetRestoresItsOwnGroupOnly()
    {
        Player.Click("OptionsButton");
        Engine.Step();
        Widget<Slider>("CameraTurnSpeedSlider").value = 5f;
        Widget<Slider>("MusicSlider").value = 0.25f;
        Widget<Toggle>("VSyncToggle").isOn = false;

        // The audio reset returns music to 0.8 in both slider and bus, but leaves the turn speed
        // of 5 and vsync off from the other groups.
        Player.Click("ResetAudioButton");
        Assert.Equal(0.8f, Widget<Slider>("MusicSlider").value);
        Assert.Equal(0.8f, FMODUnity.RuntimeManager.GetBus("bus:/Music").Volume);
        Assert.Equal(5f, SettingsManager.Instance.RTSCameraTurnSpeed);
        Assert.Equal(0, QualitySettings.vSyncCount);

        // The 30 cap is set first so the video reset has a cap to undo: it restores vsync 1 and no
        // frame cap, which is -1 and shown as None, and keeps the controls group.
        Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").value = 0;
        Assert.Equal(30, Application.targetFrameRate);
        Player.Click("ResetVideoButton");
        Assert.True(Widget<Toggle>("VSyncToggle").isOn);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.Equal("None", Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").options[Widget<TMPro.TMP_Dropdown>("FPSCapDropdown").value].text);
        Assert.Equal(5f, SettingsManager.Instance.RTSCameraTurnSpeed);

        // The controls reset returns the turn speed to its default of 3.
        Player.Click("ResetControlsButton");
        Assert.Equal(3f, SettingsManager.Instance.RTSCameraTurnSpeed);
        Assert.Equal(3f, Widget<Slider>("CameraTurnSpeedSlider").value);
    }

    [Fact]
    public void AKeyBindingTakesTheNextKeyAndWorksInPlayAfterARestart()
    {
        Player.Click("OptionsButton");
        Engine.Step();
        Assert.Equal("[ Escape ]", Player.Text("BindingValue_Pause"));

        // Clicking a binding shows the prompt and listens; the next key becomes the binding and
        // listening ends.
        Player.Click("Binding_Pause");
        Assert.Equal("[ Press Key ]", Player.Text("BindingValue_Pause"));
        Player.Press(KeyCode.P);
        Assert.Equal("[ P ]", Player.Text("BindingValue_Pause"));
        Assert.False(OptionsMenuController.Instance.ControlsListeningForBinding);

        // Escape pressed while listening is not taken as the new binding and does not close the
        // options menu, so P stays.
        Player.Click("Binding_Pause");
        Player.Press(KeyCode.Escape);
        Assert.Equal("[ P ]", Player.Text("BindingValue_Pause"));
        Assert.Equal(MenuType.Options, MenuManager.Instance.CurrentMenuType);

        // The rebinding is kept across the restart: in a battle Escape no longer pauses while P
        // pauses and opens the pause menu.
        Restart();
        OpenSandboxMap();
        Player.Press(KeyCode.Escape);
        Assert.False(BattleController.Instance.GamePaused);
        Player.Press(KeyCode.P);
        Assert.True(BattleController.Instance.GamePaused);
        Assert.Equal(MenuType.Pause, MenuManager.Instance.CurrentMenuType);
    }

    [Fact]
    public void TheLastCampaignMapWonLeadsToTheCampaignCompleteWindow()
    {
        // Saved progression 1 unlocks map 1, which this test treats as the last campaign map.
        PlayerPrefs.SetInt("CampaignProgression", 1);
        PlayerPrefs.Save();
        Restart();
        Player.Click("CampaignButton");
        Player.Click("CampaignMap1");
        Engine.Steps(2);

        // Only humans are placed: the campaign map brings its own zombies and baby, as
        // CampaignSetupTests checks.
        Place("Humans", "H_Melee_Katana", (257, 250), (259, 250));
        Place("Humans", "H_Ranged_Revolver", (258, 255));
        StartBattle();
        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Assert.StartsWith("HUMANS WIN!", Player.Text("EndGameText"));
        // Tab on the end panel leaves the battle; winning the last map opens the campaign complete
        // menu once, clears its flag and leaves no entities.
        Player.Press(KeyCode.Tab);
        Engine.Step();

        Assert.Equal("MainMenu", Engine.ActiveScene);
        Assert.Equal(MenuType.CampaignComplete, MenuManager.Instance.CurrentMenuType);
        Assert.False(CampaignManager.Instance.ShouldShowCampaignCompleteWindow);
        Assert.Equal(0, Entities.EntityCount);
        // Its back button returns to the main menu with the campaign button shown again.
        Player.Click("CampaignCompleteBackButton");
        Engine.Step();
        Assert.Equal(MenuType.Main, MenuManager.Instance.CurrentMenuType);
        Assert.True(Player.IsShown("CampaignButton"));
    }
}
