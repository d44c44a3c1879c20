/*
 * Plays battles through frame steps and simulated input to check pause and time controls, the
 * camera, the renderer systems and the card pose of the menu warriors. PauseAndTimeTests opens the
 * first sandbox map and lays out the small battle for every test before StartBattle is called.
 * Camera tests hold keys and move the mouse through Input, with Hold keeping a key down for a
 * number of frames. Renderer tests compare the counts each renderer system reports with
 * Graphics.InstancesDrawn for the matching mesh.
 */
using System.Linq;
using Unity.Entities;
using UnityEngine;
using Xunit;

public class PauseAndTimeTests : GameTest
{
    /// <summary>
    /// Each test gets a fresh program with the map open and the baby, two revolvers and nine
    /// walkers placed, but the battle not started.
    /// </summary>
    public PauseAndTimeTests()
    {
        OpenSandboxMap();
        SetUpSmallBattle();
    }

    [Fact]
    public void ThePauseMenuStopsTimeAndItsButtonsWork()
    {
        StartBattle();
        Engine.Steps(30);
        Player.Press(KeyCode.Escape);
        Assert.Equal(MenuType.Pause, MenuManager.Instance.CurrentMenuType);
        // The pause menu stops time with a time scale of 0.
        Assert.Equal(0f, Time.timeScale);
        var zombie = Zombies.First();
        var position = Get<UnitTransformData>(zombie).Position;
        // The speed keys still work while paused: the label shows x2, but time stays at 0 and 30
        // frames leave the zombie where it was.
        Player.Press(KeyCode.Alpha2);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("x2", Player.Text("TimeValueText"));
        Engine.Steps(30);
        Assert.Equal(position, Get<UnitTransformData>(zombie).Position);

        Player.Click("SettingsButton");
        Assert.Equal(MenuType.Options, MenuManager.Instance.CurrentMenuType);
        Player.Click("OptionsBackButton");
        Engine.Step();
        Assert.Equal(MenuType.Pause, MenuManager.Instance.CurrentMenuType);

        // Resume applies the chosen x2 speed after one step, and the zombie moves on the next
        // frame.
        Player.Click("ResumeButton");
        Engine.Step();
        Assert.Equal(MenuType.None, MenuManager.Instance.CurrentMenuType);
        Assert.Equal(2f, Time.timeScale);
        Engine.Step();
        Assert.NotEqual(position, Get<UnitTransformData>(zombie).Position);

        Player.Press(KeyCode.Escape);
        // Restart returns to setup at normal speed with no menu, and the zombie back at its
        // spawned position.
        Player.Click("RestartButton");
        Engine.Step();
        Assert.Equal(GameState.BattleSetup, BattleController.Instance.GameState);
        Assert.True(Player.IsShown("BattleSetupPanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(MenuType.None, MenuManager.Instance.CurrentMenuType);
        Assert.Equal(Get<UnitTransformData>(zombie).SpawnedPosition, Get<UnitTransformData>(zombie).Position);

        // The ended battle's time stays frozen under the pause menu and after it.
        StartBattle();
        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Player.Press(KeyCode.Escape);
        Player.Click("ResumeButton");
        Engine.Step();
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void QuitGoesBackToTheMainMenuFromWhereANewBattleIsPlayed()
    {
        StartBattle();
        Player.Press(KeyCode.Escape);
        // Quit empties the entity world at once; the loading menu appears within 10 frames and the
        // main menu scene one step later.
        Player.Click("QuitButton");
        Assert.Equal(0, Entities.EntityCount);
        Player.RunUntil(() => MenuManager.Instance.CurrentMenuType == MenuType.Loading, 10);
        Assert.StartsWith("LOADING", Player.Text("LoadingText"));
        Engine.Step();
        Assert.Equal("MainMenu", Engine.ActiveScene);

        // Map 1 then hosts the same small battle, which must end with all nine walkers dead.
        Engine.Step();
        OpenSandboxMap(1);
        SetUpSmallBattle();
        StartBattle();
        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Assert.Equal(9, BattleController.Instance.NbZombiesDead);
    }

    [Fact]
    public void KeysOneAndTwoStepTheSpeedOfTime()
    {
        StartBattle();
        // Worked steps: each press of 2 doubles time, from x1 to x2 and then x4, where a third
        // press stays; at that top speed the speed-up texts turn black.
        Player.Press(KeyCode.Alpha2);
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal("x2", Player.Text("TimeValueText"));
        Assert.Equal(Color.white, Player.Find("SpeedUpTitle").GetComponent<TMPro.TextMeshProUGUI>().color);
        Player.Press(KeyCode.Alpha2);
        Player.Press(KeyCode.Alpha2);
        Assert.Equal(4f, Time.timeScale);
        Assert.Equal(Color.black, Player.Find("SpeedUpTitle").GetComponent<TMPro.TextMeshProUGUI>().color);
        Assert.Equal(Color.black, Player.Find("SpeedUpKey").GetComponent<TMPro.TextMeshProUGUI>().color);

        // Five presses of 1 halve 4 to 2, 1, 0.5 and 0.25, and the fifth stays at 0.25 with the
        // title white again.
        foreach (var _ in Enumerable.Range(0, 5)) Player.Press(KeyCode.Alpha1);
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal("x0.25", Player.Text("TimeValueText"));
        Assert.Equal(Color.white, Player.Find("SpeedUpTitle").GetComponent<TMPro.TextMeshProUGUI>().color);
    }

    [Fact]
    public void CinemaModeHidesTheBattleUIAndTheFPSShows()
    {
        StartBattle();
        // With the default settings, 180 frames give a counter of 59 to 61 FPS.
        Engine.Steps(180);
        Assert.Matches("^(59|60|61) FPS$", Player.Text("FPSText"));

        // C toggles cinema mode: both battle side panels hide, and a second press shows them
        // again.
        Player.Press(KeyCode.C);
        Assert.False(Player.IsShown("InBattleLeftPanel"));
        Assert.False(Player.IsShown("InBattleRightPanel"));
        Player.Press(KeyCode.C);
        Assert.True(Player.IsShown("InBattleRightPanel"));
    }
}

public class CameraTests : GameTest
{
    /// <summary>
    /// Reads the main camera's transform on each access, so the asserts see its current position
    /// and rotation.
    /// </summary>
    private static Transform Camera => UnityEngine.Camera.main.transform;

    /// <summary>
    /// The key is released after the frames run, so the next Hold or Press starts from a key up.
    /// </summary>
    private static void Hold(KeyCode key, int frames)
    {
        Input.SetKey(key, true);
        Engine.Steps(frames);
        Input.SetKey(key, false);
    }

    [Fact]
    public void TheCameraStartsAtTheMapsStartPointOrBehindTheBaby()
    {
        OpenSandboxMap();
        // The sandbox map puts the camera at its start point; after Quit and 10 frames, the
        // campaign map puts it behind its baby.
        Assert.Equal(new Vector3(258f, 25f, 220f), Camera.position);

        Player.Press(KeyCode.Escape);
        Player.Click("QuitButton");
        Engine.Steps(10);
        OpenCampaignMap();
        Assert.Equal(new Vector3(258.5f, 25f, 212.5f), Camera.position);
    }

    [Fact]
    public void TheCameraMovesTurnsAndZoomsWithinItsLimits()
    {
        OpenSandboxMap();
        var start = Camera.position;
        // Holding W for 30 frames moves the camera over 5 units forward in z while its height
        // stays within 0.1.
        Hold(KeyCode.W, 30);
        Assert.True(Camera.position.z > start.z + 5f);
        Assert.Equal(start.y, Camera.position.y, 1);

        // In setup the camera turns only while the rotate-camera action is held.
        var yaw = Camera.rotation.eulerAngles.y;
        // Mouse movement alone for 10 frames must not turn the camera; with left Alt held for 30
        // frames it turns over 20 degrees.
        Input.SetMouseMovement(1f, 0f);
        Engine.Steps(10);
        Assert.Equal(yaw, Camera.rotation.eulerAngles.y, 2);
        Hold(KeyCode.LeftAlt, 30);
        Input.SetMouseMovement(0f, 0f);
        Assert.True(Camera.rotation.eulerAngles.y > yaw + 20f);

        // Zoom limits: 120 frames of Z bottom out between 1 and 1.5 high, and 300 frames of X top
        // out between 140 and 150.
        Hold(KeyCode.Z, 120);
        Assert.InRange(Camera.position.y, 1f, 1.5f);
        Hold(KeyCode.X, 300);
        Assert.InRange(Camera.position.y, 140f, 150f);

        // 600 frames each of A and S push the camera to a corner: it stops at no less than -100 on
        // both axes, below 0 on at least one.
        Hold(KeyCode.A, 600);
        Hold(KeyCode.S, 600);
        Assert.True(Camera.position.x >= -100f && Camera.position.z >= -100f);
        Assert.True(Camera.position.x < 0f || Camera.position.z < 0f);
    }

    [Fact]
    public void TheTurnSpeedSettingIsReadLive()
    {
        OpenSandboxMap();
        // Measures the yaw change over 20 frames of left Alt with a fixed small mouse movement.
        float TurnFor20Frames()
        {
            var yaw = Camera.rotation.eulerAngles.y;
            Input.SetMouseMovement(0.1f, 0f);
            Hold(KeyCode.LeftAlt, 20);
            Input.SetMouseMovement(0f, 0f);
            return Camera.rotation.eulerAngles.y - yaw;
        }
        float slow = TurnFor20Frames();
        Engine.Steps(60);

        Player.Press(KeyCode.Escape);
        Player.Click("SettingsButton");
        Engine.Step();
        // Worked case: the default turn speed of 3 is raised to 9, so the same input turns about
        // three times as far; 2.5 to 3.5 allows for frame timing.
        Player.Find("CameraTurnSpeedSlider").GetComponent<UnityEngine.UI.Slider>().value = 9f;
        Player.Click("OptionsBackButton");
        Player.Click("ResumeButton");
        Engine.Step();
        Assert.InRange(TurnFor20Frames() / slow, 2.5f, 3.5f);
    }
}

public class RendererTests : GameTest
{
    /// <summary>
    /// LOD 0 is the prefab's own mesh, 1 and 2 come from the rendering data, and any other level
    /// falls to LOD2.
    /// </summary>
    private static Mesh Lod(BarricadeType type, int lod)
    {
        var data = BarricadePrefabManager.Instance.GetBarricadePrefab(type).GetComponent<BarricadeRenderingDataWrapper>().Value;
        return lod == 0 ? data.ObjectPrefab.GetComponent<MeshFilter>().mesh : lod == 1 ? data.LOD1 : data.LOD2;
    }

    private static BarricadeRendererSystem BarricadeRenderer => World.Active.GetExistingSystem<BarricadeRendererSystem>();

    [Fact]
    public void BarricadesAreDrawnAtTheirLevelOfDetailUntilTheyFall()
    {
        OpenSandboxMap();
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Baseball", (300, 280));
        // Three pallets stand on row z 233 and one far off at z 280; the riot cop at z 230 starts
        // right by the row.
        Place("Barricades", "Low_Pallet", (257, 233), (258, 233), (259, 233), (258, 280));
        Place("Zombies", "Z_Walker_RiotCop", (258, 230));
        Engine.Steps(2);
        // Before the battle the row's three draw at LOD1 and the far one at LOD2, with nothing at
        // LOD0, matching the system's own counts.
        Assert.Equal(3, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 1)));
        Assert.Equal(1, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 2)));
        Assert.Equal((0, 3, 1), (BarricadeRenderer.Lod0Count, BarricadeRenderer.Lod1Count, BarricadeRenderer.Lod2Count));

        StartBattle();
        // Up to 3000 frames are allowed for one pallet to fall; two steps later only two remain at
        // LOD1.
        Player.RunUntil(() => BattleController.Instance.NbBarricadesDead == 1, 3000);
        Engine.Steps(2);
        Assert.Equal(2, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 1)));

        // Close to the camera, then behind it.
        Input.SetKey(KeyCode.Z, true);
        // 120 frames of zoom bring the two remaining row pallets to LOD0, while the one at z 280
        // stays at LOD2 and none is left at LOD1.
        Engine.Steps(120);
        Input.SetKey(KeyCode.Z, false);
        Assert.Equal(2, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 0)));
        Assert.Equal(1, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 2)));
        Assert.Equal(0, Graphics.InstancesDrawn(Lod(BarricadeType.Low_Pallet, 1)));
    }

    [Fact]
    public void UnitsAreDrawnWithTheirTypesMeshUntilTheirBodyIsHidden()
    {
        // Counts the instances drawn with the mesh of a unit type's prefab.
        static int Drawn(UnitType type) => Graphics.InstancesDrawn(CharacterPrefabManager.Instance.GetCharacterPrefab(type).GetComponent<MeshFilter>().mesh);
        OpenSandboxMap();
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Katana", (258, 244));
        Place("Zombies", "Z_Walker_Hobo", (258, 240));
        Place("Zombies", "Z_Walker_Infected", (300, 240));
        Engine.Step();
        // Before the battle each of the three units is drawn once.
        Assert.Equal((1, 1, 1), (Drawn(UnitType.H_Melee_Katana), Drawn(UnitType.Z_Walker_Hobo), Drawn(UnitType.Z_Walker_Infected)));

        // The hobo falls to the katana; the infected, far away, is still on its way.
        StartBattle();
        // Traced: after the hobo dies its mesh is still drawn 570 frames later and gone 60 frames
        // after that, while the katana stays drawn.
        Player.RunUntil(() => BattleController.Instance.NbZombiesDead == 1, 600);
        Engine.Steps(570);
        Assert.Equal((1, 1), (Drawn(UnitType.H_Melee_Katana), Drawn(UnitType.Z_Walker_Hobo)));
        Engine.Steps(60);
        Assert.Equal((1, 0), (Drawn(UnitType.H_Melee_Katana), Drawn(UnitType.Z_Walker_Hobo)));
    }

    [Fact]
    public void OnlyFlyingBulletsInFrontOfTheCameraAreDrawn()
    {
        OpenSandboxMap();
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Ranged_Shotgun", (258, 240));
        Place("Zombies", "Z_Walker_Hobo", (258, 234));
        // The 9mm bullet mesh is compared with what the bullet renderer draws at LOD0.
        var renderer = World.Active.GetExistingSystem<BulletRendererSystem>();
        var mesh = BulletManager.Instance.GetBulletPrefab(BulletType.Bullet_9mm).GetComponent<DataOrientedDataHolder.SimpleMeshRenderingDataWrapper>().Value.ObjectPrefab.GetComponent<MeshFilter>().mesh;
        StartBattle();

        // Each frame draws what the frame before left in front of the camera, flying.
        var bullets = With<BulletTransformData>();
        bool sawVolley = false, sawCulledFlight = false;
        for (int frame = 0; frame < 400; frame++)
        {
            var camera = UnityEngine.Camera.main.transform;
            var flying = bullets.Select(Get<BulletTransformData>).Where(b => !b.PreventDrawing).ToArray();
            // A bullet counts when it is not marked to skip drawing and the cosine between the
            // camera's forward and the direction to it exceeds 0.45, about 63 degrees off axis.
            int inFront = flying.Count(b => Vector3.Dot(camera.forward, ((Vector3)b.Position - camera.position).normalized) > 0.45f);
            Engine.Step();
            Assert.Equal(inFront, renderer.Lod0Count);
            Assert.Equal(inFront, Graphics.InstancesDrawn(mesh));
            // A count of 5 is taken as a shotgun volley in flight; a frame with flying bullets but
            // none in front shows culling.
            sawVolley |= inFront == 5;
            sawCulledFlight |= inFront == 0 && flying.Length > 0;
        }
        Assert.True(sawVolley);
        Assert.True(sawCulledFlight);
        // After 400 frames no bullet is left to draw.
        Assert.Equal(0, renderer.Lod0Count);
    }
}

public class CardPoseTests : GameTest
{
    [Fact]
    public void TheCardPoseSetsEveryWarriorAnimatorAtAQuarter()
    {
        // The menu's Warriors object holds six animators, each posed at a normalized time of 0.25.
        var animators = Player.Find("Warriors").GetComponentsInChildren<Animator>();
        Assert.Equal(6, animators.Length);
        Assert.All(animators, a => Assert.Equal(0.25f, a.NormalizedTime));
    }
}
