/*
 * Builds in code every object the game's scenes need. Start registers a builder for the main menu
 * and one for each entry of Maps, creates the boot objects once, then loads the main menu and runs
 * a frame. Each builder creates GameObjects, adds the game's components, sets their fields and
 * wires button clicks through persistent listeners. Maps, Obstacles and CampaignBudgets are all
 * read with the same map index, so they must keep equal lengths and the same order. The object
 * names set here are the ones Program looks up through Player.
 */
using System;
using System.Linq;
using DataOrientedDataHolder;
using InControl;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The engine's part of the game: the boot objects and the scenes, built in code with their inspector fields wired
/// as the scene files would have them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These layer numbers become masks by shifting: layer 8 gives 1 &lt;&lt; 8 = 256 for the spawn
    /// manager, and layer 9 gives 512 for pathfinding.
    /// </summary>
    public const int TerrainLayer = 8;
    public const int ObstacleLayer = 9;

    /// <summary>
    /// The index into this array is the map index. It selects the scene registered in Start, the
    /// row of Obstacles, the entry of CampaignBudgets and the MapIndex of the i-th map button.
    /// </summary>
    public static readonly (string DisplayName, string SceneName)[] Maps = { ("Suburbs", "Map_Suburbs"), ("Downtown", "Map_Downtown") };

    /// <summary>The obstacles of each map, as (min x, min z, max x, max z) in cells.</summary>
    public static readonly int[][] Obstacles =
    {
        new[] { 228, 246, 246, 248, 270, 230, 274, 240 },
        new[] { 240, 250, 252, 252, 264, 250, 276, 252 },
    };

    /// <summary>
    /// BattleController gets its campaign budget by map index: 300 for map 0 and 400 for map 1.
    /// </summary>
    public static readonly int[] CampaignBudgets = { 300, 400 };

    /// <summary>Registers the scenes, creates the boot objects and loads the main menu.</summary>
    public static void Start()
    {
        Engine.RegisterScene("MainMenu", BuildMainMenu);
        for (int i = 0; i < Maps.Length; i++)
        {
            // The loop index is copied first. A for-loop variable is a single variable shared by
            // every lambda made in the loop, so without the copy each builder would see its final
            // value, Maps.Length, and index past the end of Obstacles.
            int mapIndex = i;
            Engine.RegisterScene(Maps[i].SceneName, () => BuildMap(mapIndex));
        }

        // The boot objects are built once, outside any registered scene, before the first scene
        // load.
        Engine.Build(BuildBootObjects);
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        // A frame runs after asking for the main menu, before Program steps again and reads the
        // version text.
        Engine.Step();
    }

    #region Boot

    private static void BuildBootObjects()
    {
        var campaign = new GameObject("CampaignManager").AddComponent<CampaignManager>();
        // CampaignManager gets one entry per row of Maps, in the same order, so a campaign entry
        // and a map index line up.
        campaign.Maps = Maps.Select(m => new CampaignManager.CampaignMap { DisplayName = m.DisplayName, SceneName = m.SceneName }).ToArray();
        new GameObject("SettingsManager", typeof(SettingsManager));
        new GameObject("InputManager", typeof(InputManager), typeof(InControlManager));
        new GameObject("FMODManager", typeof(FMODManager));
        // Unit and barricade stats come from CSV text assets loaded from Resources under Data/.
        new GameObject("UnitCaracManager").AddComponent<UnitCaracManager>().UnitCaracCSVFile = Resources.Load<TextAsset>("Data/UnitCaracs");
        new GameObject("BarricadeCaracManager").AddComponent<BarricadeCaracManager>().BarricadeCaracCSVFile = Resources.Load<TextAsset>("Data/BarricadeCaracs");
    }

    #endregion

    #region Main menu

    private static void BuildMainMenu()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var menuManager = canvas.AddComponent<MenuManager>();
        // MenuManager's prefab fields are filled before MainController is added to the same
        // canvas.
        BuildMenuPrefabs(menuManager, canvas.transform);
        canvas.AddComponent<MainController>();
        // The version label starts empty and carries VersionDisplayController. Program reads it
        // back as VersionText.
        Text("VersionText", canvas, "").gameObject.AddComponent<VersionDisplayController>();

        // The card poses of the warriors shown on the cards' renders.
        var poses = new GameObject("CardPoses").AddComponent<EditorCardAnimForcePose>();
        poses.WarriorsParent = new GameObject("Warriors").transform;
        // Two clusters of three give six Animator objects, named Warrior00 to Warrior12, under
        // Warriors.
        for (int c = 0; c < 2; c++)
        {
            var cluster = Child(poses.WarriorsParent.gameObject, "Cluster" + c);
            for (int w = 0; w < 3; w++) Child(cluster, "Warrior" + c + w, typeof(Animator));
        }
    }

    private static void BuildMenuPrefabs(MenuManager menuManager, Transform uiTransform)
    {
        // UITransform is set before any prefab is built. It points at the canvas passed in, which
        // is either the main menu's canvas or the map's.
        menuManager.UITransform = uiTransform;

        // Each menu below is built the same way: it is created as a prefab, tagged with its
        // MenuType, given its buttons, and stored in the matching MenuManager field.
        var loading = Menu<MenuController>("LoadingMenu", MenuType.Loading);
        var loadingText = loading.gameObject.AddComponent<LoadingSceneAnimatedText>();
        loadingText.LoadingText = Text("LoadingText", loading.gameObject, "LOADING");
        menuManager.LoadingMenuPrefab = loading.gameObject;

        var main = Menu<MainMenuController>("MainMenu", MenuType.Main);
        Button("CampaignButton", main.gameObject, main.Campaign);
        // Labels come from the object names: SandboxButton gets a child named SandboxButtonText
        // that reads SANDBOX.
        Button("SandboxButton", main.gameObject, main.Sandbox);
        Button("OptionsButton", main.gameObject, main.Options);
        Button("ExitButton", main.gameObject, main.Exit);
        menuManager.MainMenuPrefab = main.gameObject;

        var campaign = Menu<CampaignMenuController>("CampaignMenu", MenuType.Campaign);
        MapButtons("CampaignMap", campaign.gameObject);
        Button("CampaignBackButton", campaign.gameObject, campaign.Back);
        menuManager.CampaignMenuPrefab = campaign.gameObject;

        var sandbox = Menu<SandboxMenuController>("SandboxMenu", MenuType.Sandbox);
        MapButtons("SandboxMap", sandbox.gameObject);
        Button("SandboxBackButton", sandbox.gameObject, sandbox.Back);
        menuManager.SandboxMenuPrefab = sandbox.gameObject;

        menuManager.OptionsMenuPrefab = BuildOptionsMenu().gameObject;

        var pause = Menu<PauseMenuController>("PauseMenu", MenuType.Pause);
        Button("ResumeButton", pause.gameObject, pause.Resume);
        Button("RestartButton", pause.gameObject, pause.RestartBattle);
        Button("SettingsButton", pause.gameObject, pause.Settings);
        Button("QuitButton", pause.gameObject, pause.Quit);
        menuManager.PauseMenuPrefab = pause.gameObject;

        var complete = Menu<CampaignCompleteMenuController>("CampaignCompleteMenu", MenuType.CampaignComplete);
        Text("CampaignCompleteText", complete.gameObject, "CAMPAIGN COMPLETE");
        Button("CampaignCompleteBackButton", complete.gameObject, complete.Back);
        menuManager.CampaignCompleteMenuPrefab = complete.gameObject;
    }

    private static OptionsMenuController BuildOptionsMenu()
    {
        var options = Menu<OptionsMenuController>("OptionsMenu", MenuType.Options);
        var go = options.gameObject;
        // Slider ranges are 0.5 to 10 for camera turn speed, 1 to 50 for zoom speed, and 0 to 1
        // for music and effects.
        options.CameraTurnSpeedSlider = SettingSlider("CameraTurnSpeedSlider", go, 0.5f, 10f);
        options.CameraZoomSpeedSlider = SettingSlider("CameraZoomSpeedSlider", go, 1f, 50f);
        options.MusicSlider = SettingSlider("MusicSlider", go, 0f, 1f);
        options.FXSlider = SettingSlider("FXSlider", go, 0f, 1f);
        options.FullscreenToggle = UI("FullscreenToggle", go, typeof(Toggle)).GetComponent<Toggle>();
        options.VSyncToggle = UI("VSyncToggle", go, typeof(Toggle)).GetComponent<Toggle>();
        options.ResolutionDropdown = UI("ResolutionDropdown", go, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        options.AntiAliasingDropdown = UI("AntiAliasingDropdown", go, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        options.FPSCapDropdown = UI("FPSCapDropdown", go, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        options.PauseBGImage = UI("PauseBGImage", go, typeof(Image));

        // Each of the twelve action names yields a Binding_<action> object with
        // BindingValue_<action> text and a BindingBackground_<action> image. The name itself is
        // handed to the KeyBindingController as InControlActionName.
        string[] actions = { "TranslateForward", "TranslateLeft", "TranslateBackward", "TranslateRight", "RotateCamera", "Pause",
            "RotateBrushLeft", "RotateBrushRight", "CameraSpeedSlow", "CameraSpeedFast", "Zoom", "Dezoom" };
        // ToArray runs the Select once, so each binding object is created exactly once and
        // KeyBindings keeps the order of the actions.
        options.KeyBindings = actions.Select(action =>
        {
            var binding = UI("Binding_" + action, go).AddComponent<KeyBindingController>();
            binding.InControlActionName = action;
            binding.BindingValueText = Text("BindingValue_" + action, binding.gameObject, "");
            binding.Background = UI("BindingBackground_" + action, binding.gameObject, typeof(Image));
            return binding;
        }).ToArray();

        Button("ResetControlsButton", go, options.ResetSettingsControls);
        Button("ResetAudioButton", go, options.ResetSettingsAudio);
        Button("ResetVideoButton", go, options.ResetSettingsVideo);
        Button("OptionsBackButton", go, options.Back);
        return options;
    }

    private static SettingSlider SettingSlider(string name, GameObject parent, float min, float max)
    {
        var go = UI(name, parent);
        var slider = go.AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        var settingSlider = go.AddComponent<SettingSlider>();
        settingSlider.TextValue = Text(name + "Value", go, "");
        // Value changes reach SettingSlider through a persistent listener. Its value label is a
        // child named after the slider with Value appended, for example MusicSliderValue.
        slider.onValueChanged.AddPersistentListener(settingSlider.OnValueChanged);
        return settingSlider;
    }

    private static void MapButtons(string prefix, GameObject parent)
    {
        for (int i = 0; i < Maps.Length; i++)
        {
            // Passing SelectableButton makes the Button helper add that type and cast it to
            // SimpleButton, so it must derive from SimpleButton. No action is given, so the click
            // goes to MapSelectionButton.OnClick, added just below. Names run prefix plus index,
            // such as SandboxMap0, and each label child starts as SANDBOXMAP0.
            var button = Button(prefix + i, parent, null, typeof(SelectableButton));
            var mapButton = button.gameObject.AddComponent<MapSelectionButton>();
            mapButton.MapIndex = i;
            button.onClick.AddPersistentListener(mapButton.OnClick);
        }
    }

    private static T Menu<T>(string name, MenuType type) where T : MenuController
    {
        // The prefab gets a RectTransform at creation, so each menu is a UI object before its
        // controller is added.
        var menu = Engine.Prefab(name, typeof(RectTransform)).AddComponent<T>();
        menu.MenuType = type;
        return menu;
    }

    #endregion

    #region Map

    private static void BuildMap(int mapIndex)
    {
        // Terrain and obstacles
        var terrain = new GameObject("Terrain", typeof(BoxCollider)) { layer = TerrainLayer };
        // The terrain box spans x and z from 0 to 516 and y from -1 to 0. Its top face is the
        // ground at y = 0 that Player.Cell points at.
        terrain.GetComponent<BoxCollider>().center = new Vector3(258f, -0.5f, 258f);
        terrain.GetComponent<BoxCollider>().size = new Vector3(516f, 1f, 516f);
        int[] obstacles = Obstacles[mapIndex];
        // Four ints are read per obstacle. For the first Suburbs obstacle (228, 246, 246, 248) the
        // box is centred at (237, 2.5, 247) and sized 17.99 by 5 by 1.99: 0.01 short of the cell
        // span on x and z, and rising from the ground to a height of 5.
        for (int i = 0; i < obstacles.Length; i += 4)
        {
            var obstacle = new GameObject("Obstacle" + i / 4, typeof(BoxCollider)) { layer = ObstacleLayer };
            obstacle.transform.position = new Vector3((obstacles[i] + obstacles[i + 2]) / 2f, 2.5f, (obstacles[i + 1] + obstacles[i + 3]) / 2f);
            obstacle.GetComponent<BoxCollider>().size = new Vector3(obstacles[i + 2] - obstacles[i] - 0.01f, 5f, obstacles[i + 3] - obstacles[i + 1] - 0.01f);
        }

        // Camera
        var cameraStart = new GameObject("CameraStartPosition").transform;
        cameraStart.position = new Vector3(258f, 25f, 220f);
        cameraStart.rotation = Quaternion.Euler(50f, 0f, 0f);
        // Camera.main finds the camera by the MainCamera tag. Player relies on Camera.main to turn
        // world points into screen points.
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(FlyCamera), typeof(PostProcessLayer), typeof(PostProcessingCameraController)) { tag = "MainCamera" };
        // The camera starts at the pose of CameraStartPosition, the same transform CameraManager
        // receives below.
        camera.transform.position = cameraStart.position;
        camera.transform.rotation = cameraStart.rotation;

        // Battle (the spawn manager places the campaign's baby before the camera manager looks for it)
        new GameObject("BattleController").AddComponent<BattleController>().CampaignBudget = CampaignBudgets[mapIndex];
        // Pathfinding sees only the obstacle boxes, through mask 512. The terrain on layer 8 is
        // left out.
        new GameObject("PathfindingManager").AddComponent<PathfindingManager>().ObstacleLayerMask = 1 << ObstacleLayer;
        BuildSpawnManager(mapIndex);
        new GameObject("CameraManager").AddComponent<CameraManager>().CameraStartPosition = cameraStart;
        BuildPrefabManagers();
        BuildParticleManager();
        new GameObject("TimeManager", typeof(TimeManager));
        new GameObject("FPSManager", typeof(FPSManager));
        // One empty BakedAnimationsAsset is made for each UnitType value except Invalid, in enum
        // order.
        new GameObject("BakedAnimationsManager").AddComponent<BakedAnimationsManager>().BakedAnimationsAssets =
            Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Where(t => t != UnitType.Invalid).Select(t => ScriptableObject.CreateInstance<BakedAnimationsAsset>()).ToArray();

        // UI
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        // The map scene gets its own MenuManager and full set of menu prefabs, pause menu
        // included, from the same code the main menu uses.
        BuildMenuPrefabs(canvas.AddComponent<MenuManager>(), canvas.transform);
        BuildBattleSetupUI(canvas);
        BuildInBattleUI(canvas);
    }

    private static void BuildSpawnManager(int mapIndex)
    {
        var spawnManager = new GameObject("SpawnManager").AddComponent<SpawnManager>();
        spawnManager.SpawnCursorCharacter = new GameObject("SpawnCursorCharacter", typeof(MeshRenderer));
        spawnManager.SpawnRangeCircle = new GameObject("SpawnRangeCircle", typeof(MeshRenderer));
        spawnManager.TerrainLayerMask = 1 << TerrainLayer;
        spawnManager.BarricadeMaterialValid = new Material { name = "Valid", color = Color.green };
        spawnManager.BarricadeMaterialNonValid = new Material { name = "NonValid", color = Color.red };
        // The baby prefab holds BabyController and a BabyMesh child with a renderer and a filter.
        spawnManager.BabyPrefab = Engine.Prefab("Baby", typeof(BabyController));
        Child(spawnManager.BabyPrefab, "BabyMesh", typeof(MeshRenderer), typeof(MeshFilter));

        // The map's campaign armies: a block of walkers facing the baby, and the baby behind the defence line.
        var campaignSpawn = ScriptableObject.CreateInstance<BakedCampaignSpawn>();
        // Map 0 sends infected walkers; any other index sends punk runners.
        var zombies = new BakedCampaignSpawn.ZombieSpawn { ZombieType = (int)(mapIndex == 0 ? UnitType.Z_Walker_Infected : UnitType.Z_Runner_Punk) };
        // Six zombies stand on cells x = 255 to 260 along row z = 236, each facing +z. CellIDs and
        // Forwards grow together, so entry k of one belongs with entry k of the other.
        for (int x = 255; x < 261; x++)
        {
            zombies.CellIDs.Add(PathfindingHelper.GetWorldCellIDFromCellIndex(x, 236));
            zombies.Forwards.Add(new float3(0f, 0f, 1f));
        }
        campaignSpawn.ZombieSpawnsPerType.Add(zombies);
        // (258.5, 0, 262.5) is Player.Cell(258, 262), the cell where Program puts its sandbox
        // baby. Facing -z turns the baby toward the zombie row at z = 236.
        campaignSpawn.BabySpawn.WorldPosition = new float3(258.5f, 0f, 262.5f);
        campaignSpawn.BabySpawn.WorldForward = new float3(0f, 0f, -1f);
        spawnManager.CampaignBakedSpawnAsset = campaignSpawn;
    }

    private static void BuildPrefabManagers()
    {
        new GameObject("CharacterPrefabManager", typeof(CharacterPrefabManager));
        var characters = new GameObject("CharacterPrefabSettings").AddComponent<CharacterPrefabSettings>();
        // Every public GameObject field is filled by reflection; the static Instance field is not
        // a GameObject, so it is skipped. The mesh prefab name is the field name with underscores
        // trimmed from both ends and "_Prefab" removed.
        foreach (var field in typeof(CharacterPrefabSettings).GetFields().Where(f => f.FieldType == typeof(GameObject)))
            field.SetValue(characters, MeshPrefab(field.Name.Trim('_').Replace("_Prefab", "")));

        new GameObject("BarricadePrefabManager", typeof(BarricadePrefabManager));
        var barricades = new GameObject("BarricadePrefabSettings").AddComponent<BarricadePrefabSettings>();
        foreach (var field in typeof(BarricadePrefabSettings).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            // Barricade names only lose their outer underscores. For example, _Low_Crate gives
            // mesh prefab Low_Crate, LOD meshes Low_Crate_LOD1 and Low_Crate_LOD2, and ECS prefab
            // Low_Crate_ECS, and the field holds the ECS prefab.
            string name = field.Name.Trim('_');
            var ecsPrefab = Engine.Prefab(name + "_ECS");
            ecsPrefab.AddComponent<BarricadeRenderingDataWrapper>().Value = new BarricadeRenderingData
            {
                ObjectPrefab = MeshPrefab(name),
                LOD1 = new Mesh { name = name + "_LOD1" },
                LOD2 = new Mesh { name = name + "_LOD2" },
            };
            field.SetValue(barricades, ecsPrefab);
        }

        new GameObject("BulletManager", typeof(BulletManager));
        var bullets = new GameObject("BulletPrefabSettings").AddComponent<BulletPrefabSettings>();
        foreach (var field in typeof(BulletPrefabSettings).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            // For example, _9mm_Prefab becomes 9mm, so the field holds 9mm_ECS, which wraps mesh
            // prefab 9mm. _Rocket_Prefab likewise gives Rocket_ECS.
            string name = field.Name.Trim('_').Replace("_Prefab", "");
            var ecsPrefab = Engine.Prefab(name + "_ECS");
            ecsPrefab.AddComponent<SimpleMeshRenderingDataWrapper>().Value = new SimpleMeshRenderingData { ObjectPrefab = MeshPrefab(name) };
            field.SetValue(bullets, ecsPrefab);
        }
    }

    private static GameObject MeshPrefab(string name)
    {
        // Each call makes a separate prefab whose new material and mesh carry the prefab's name.
        var prefab = Engine.Prefab(name, typeof(MeshRenderer), typeof(MeshFilter));
        prefab.GetComponent<MeshRenderer>().material = new Material { name = name };
        prefab.GetComponent<MeshFilter>().mesh = new Mesh { name = name };
        return prefab;
    }

    private static void BuildParticleManager()
    {
        var particles = new GameObject("ParticleManager").AddComponent<ParticleManager>();
        // The prefab is named after the enum value, so ParticleFXType.Blood gives Blood, and its
        // FXParticle is tagged with that same type.
        GameObject Particle(ParticleFXType type)
        {
            var prefab = Engine.Prefab(type.ToString(), typeof(ParticleSystem));
            prefab.AddComponent<FXParticle>().FXType = type;
            return prefab;
        }
        particles.BloodPrefab = Particle(ParticleFXType.Blood);
        particles.MuzzleflashSmallPrefab = Particle(ParticleFXType.Muzzleflash_Small);
        particles.DustSmallPrefab = Particle(ParticleFXType.Dust_Small);
        particles.BarricadeDust2x2Prefab = Particle(ParticleFXType.Barricade_Dust_2x2);
        particles.RocketExplosionPrefab = Particle(ParticleFXType.Rocket_Explosion);
    }

    private static void BuildBattleSetupUI(GameObject canvas)
    {
        var setup = UI("BattleSetupUI", canvas).AddComponent<UIBattleSetupManager>();
        var panel = setup.BattleSetupPanel = UI("BattleSetupPanel", canvas);
        // The four army count texts start empty. Program's ShowArmies prints them after
        // placements.
        setup.HumansNBText = Text("HumansNBText", panel);
        setup.HumansTotalText = Text("HumansTotalText", panel);
        setup.ZombieNBText = Text("ZombieNBText", panel);
        setup.ZombieTotalText = Text("ZombieTotalText", panel);
        setup.PlaceBabyText = Text("PlaceBabyText", panel, "Place the baby");
        setup.PlaceZombiesText = Text("PlaceZombiesText", panel, "Place zombies");
        setup.PlaceHumansText = Text("PlaceHumansText", panel, "Place humans");
        // The fade image hangs directly under the canvas, outside the setup panel, and is coloured
        // black.
        setup.FadeToBlackImage = UI("FadeToBlackImage", canvas, typeof(Image)).GetComponent<Image>();
        setup.FadeToBlackImage.color = Color.black;

        // Tabs, each showing its grid of card groups
        var tabGroup = UI("Tabs", panel).AddComponent<UITabGroup>();
        var grids = UI("Grids", panel);
        // Each tab <name>Tab gets a <name>TabBorder image and a Button whose click calls
        // UITab.OnClick. Its <name>Grid lives under Grids and holds one UICardGroup per group
        // passed in.
        UITab Tab(string name, params (SpawnGroupType Group, string[] Types)[] groups)
        {
            var grid = UI(name + "Grid", grids);
            foreach (var (group, types) in groups)
            {
                var cardGroup = UI(group + "Group", grid).AddComponent<UICardGroup>();
                cardGroup.SpawnGroupType = group;
                foreach (var type in types) Card(cardGroup.gameObject, group, type);
            }
            var tabObject = UI(name + "Tab", tabGroup.gameObject, typeof(Image));
            var tab = tabObject.AddComponent<UITab>();
            tab.BGImage = tabObject.GetComponent<Image>();
            tab.SelectedBorder = UI(name + "TabBorder", tabObject, typeof(Image));
            tab.ChildGameObject = grid;
            tabObject.AddComponent<Button>().onClick.AddPersistentListener(tab.OnClick);
            return tab;
        }
        // Card lists come from enum names by prefix. H_Ranged selects every UnitType name starting
        // with it, such as H_Ranged_Revolver, whose card becomes Card_H_Ranged_Revolver.
        string[] Units(string prefix) => Enum.GetNames(typeof(UnitType)).Where(n => n.StartsWith(prefix)).ToArray();
        string[] Barricades(string prefix) => Enum.GetNames(typeof(BarricadeType)).Where(n => n.StartsWith(prefix)).ToArray();
        var babyTab = Tab("Baby", (SpawnGroupType.Baby, new[] { "Baby" }));
        var humansTab = Tab("Humans", (SpawnGroupType.Human_Melee, Units("H_Melee")), (SpawnGroupType.Human_Ranged, Units("H_Ranged")));
        var barricadesTab = Tab("Barricades", (SpawnGroupType.Barricade_Low, Barricades("Low")), (SpawnGroupType.Barricade_High, Barricades("High")));
        var zombiesTab = Tab("Zombies", (SpawnGroupType.Zombie_Walker, Units("Z_Walker")), (SpawnGroupType.Zombie_Runner, Units("Z_Runner")));
        // Tabs are ordered baby, humans, barricades, zombies; the humans tab is the one handed
        // over as CampaignFirstTabToSelect.
        tabGroup.Tabs = new[] { babyTab, humansTab, barricadesTab, zombiesTab };
        setup.BabyTab = babyTab.gameObject;
        setup.BabyGrid = babyTab.ChildGameObject;
        setup.ZombieTab = zombiesTab.gameObject;
        setup.ZombieGrid = zombiesTab.ChildGameObject;
        setup.CampaignFirstTabToSelect = humansTab;

        Button("ClearHumansButton", panel, setup.ClearHumans);
        Button("ClearBarricadesButton", panel, setup.ClearBarricades);
        setup.ClearZombiesButton = Button("ClearZombiesButton", panel, setup.ClearZombies).gameObject;
        // The start button is built without an action. Its listener is added once
        // UIStartBattleButton exists on the same object.
        var start = Button("StartBattleButton", panel, null);
        start.onClick.AddPersistentListener(start.gameObject.AddComponent<UIStartBattleButton>().OnClick);

        // Spawn tool with its brush panel
        var spawnTool = UI("SpawnTool", panel).AddComponent<UISpawnTool>();
        var spawnPanel = spawnTool.SpawnPanel = UI("SpawnPanel", spawnTool.gameObject);
        spawnTool.UnitNameText = Text("UnitNameText", spawnPanel);
        spawnTool.HPText = Text("HPText", spawnPanel);
        var dpsRow = UI("DPSRow", spawnPanel);
        spawnTool.DPSText = Text("DPSText", dpsRow);
        var rangeRow = UI("RangeRow", spawnPanel);
        spawnTool.RangeText = Text("RangeText", rangeRow);
        // The DPS and range texts each sit in their own row object, and those two rows are handed
        // over together.
        spawnTool.CharacterSpecificCaracElements = new[] { dpsRow, rangeRow };
        spawnTool.CostText = Text("SpawnCostText", spawnPanel);
        spawnTool.UnitPhoto = UI("UnitPhoto", spawnPanel, typeof(Image)).GetComponent<Image>();
        spawnTool.UnitDescription = Text("UnitDescription", spawnPanel);
        spawnTool.MoveCameraKeysText = Text("MoveCameraKeysText", spawnPanel);
        spawnTool.RotateBrushKeysText = Text("RotateBrushKeysText", spawnPanel);
        spawnTool.BrushPanel = UI("BrushPanel", spawnPanel);
        var brushGroup = UI("BrushGroup", spawnTool.BrushPanel).AddComponent<UIBrushGroup>();
        // Brush sizes 1, 2, 3 and 5 become Brush1, Brush2, Brush3 and Brush5; Program clicks
        // Brush3 for its zombies.
        foreach (int size in new[] { 1, 2, 3, 5 })
        {
            var brushObject = UI("Brush" + size, brushGroup.gameObject, typeof(Image));
            var brush = brushObject.AddComponent<UIBrushButton>();
            brush.BrushSize = size;
            brush.BGImage = brushObject.GetComponent<Image>();
            brush.DefaultColor = Color.white;
            brush.SelectedColor = Color.green;
            brushObject.AddComponent<Button>().onClick.AddPersistentListener(brush.OnClick);
        }

        // BudgetText is a child of the setup panel, not of BudgetPanel.
        UI("BudgetPanel", panel).AddComponent<UIBudgetPanel>().BudgetText = Text("BudgetText", panel);
    }

    private static void Card(GameObject group, SpawnGroupType groupType, string type)
    {
        // The card object carries its Button from creation. Its listener is added last, after
        // every card field is set.
        var cardObject = UI("Card_" + type, group, typeof(Button));
        UICard card;
        // The baby card needs no enum value. The other cards parse the name back into its enum,
        // which works for names taken from UnitType or BarricadeType through Units and Barricades;
        // any other name would make Enum.Parse throw.
        if (groupType == SpawnGroupType.Baby) card = cardObject.AddComponent<UIBabyCard>();
        else if (groupType == SpawnGroupType.Barricade_Low || groupType == SpawnGroupType.Barricade_High)
        {
            var barricadeCard = cardObject.AddComponent<UIBarricadeCard>();
            barricadeCard.BarricadeType = (BarricadeType)Enum.Parse(typeof(BarricadeType), type);
            card = barricadeCard;
        }
        else
        {
            var characterCard = cardObject.AddComponent<UICharacterCard>();
            characterCard.UnitType = (UnitType)Enum.Parse(typeof(UnitType), type);
            card = characterCard;
        }
        card.NameText = Text("CardName_" + type, cardObject);
        card.CostText = Text("CardCost_" + type, cardObject);
        card.Icon = UI("CardIcon_" + type, cardObject, typeof(Image)).GetComponent<Image>();
        card.BGImage = UI("CardBG_" + type, cardObject, typeof(Image)).GetComponent<Image>();
        card.DefaultColor = Color.white;
        card.SelectedColor = Color.green;
        cardObject.GetComponent<Button>().onClick.AddPersistentListener(card.OnClick);
    }

    private static void BuildInBattleUI(GameObject canvas)
    {
        var inBattle = UI("InBattleUI", canvas).AddComponent<UIInBattleManager>();
        inBattle.LeftPanel = UI("InBattleLeftPanel", canvas);
        inBattle.RightPanel = UI("InBattleRightPanel", canvas);
        inBattle.TimeValueText = Text("TimeValueText", inBattle.RightPanel);
        inBattle.SpeedUpTitle = Text("SpeedUpTitle", inBattle.RightPanel, "SPEED UP");
        inBattle.SpeedUpKey = Text("SpeedUpKey", inBattle.RightPanel, "2");
        inBattle.FPSText = Text("FPSText", inBattle.LeftPanel);

        var endGame = UI("EndGameUI", canvas).AddComponent<UIEndGamePanelManager>();
        endGame.LoadingPanel = UI("LoadingPanel", canvas);
        Text("LoadingPanelText", endGame.LoadingPanel, "LOADING BATTLE");
        // The field holds the label's GameObject, whose text reads PRESS TAB TO START THE BATTLE.
        // Program waits until this object can be found, then presses Tab.
        endGame.StartBattleText = Text("StartBattleText", canvas, "PRESS TAB TO START THE BATTLE").gameObject;
        endGame.EndGamePanel = UI("EndGamePanel", canvas);
        endGame.EndGameText = Text("EndGameText", endGame.EndGamePanel);

        var babyUI = UI("BabyUI", canvas).AddComponent<UIBabyPositionManager>();
        babyUI.BabyMarker = UI("BabyMarker", canvas, typeof(Image));
        // The marker starts inactive, so GameObject.Find does not see it until it is activated.
        babyUI.BabyMarker.SetActive(false);

        var mapSelector = UI("MapSelector", canvas).AddComponent<UIMapSelector>();
        mapSelector.MapSelectorPanel = UI("MapSelectorPanel", mapSelector.gameObject);
        // This gives a third set of map buttons, MapSelectorMap0 and MapSelectorMap1, inside the
        // selector panel.
        MapButtons("MapSelectorMap", mapSelector.MapSelectorPanel);
        mapSelector.UnfoldIcon = (RectTransform)UI("UnfoldIcon", mapSelector.gameObject).transform;
        Button("MapSelectorButton", mapSelector.gameObject, mapSelector.TogglePanel);
    }

    #endregion

    #region Helpers

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        // Passing false keeps the new object's local position, rotation and scale rather than its
        // world pose.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// RectTransform goes first in the list of components. With no other types given, the child
    /// holds just a RectTransform.
    /// </summary>
    private static GameObject UI(string name, GameObject parent, params Type[] components) => Child(parent, name, components.Prepend(typeof(RectTransform)).ToArray());

    private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        // The label lives on a new UI child; its text defaults to empty.
        var label = UI(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>A menu button: its click calls the action, as a persistent listener of the scene file.</summary>
    private static Button Button(string name, GameObject parent, UnityAction onClick, Type buttonType = null)
    {
        // The Image added here becomes the button's BGImage.
        var go = UI(name, parent, typeof(Image));
        var button = go.AddComponent<Button>();
        var simpleButton = (SimpleButton)go.AddComponent(buttonType ?? typeof(SimpleButton));
        simpleButton.BGImage = go.GetComponent<Image>();
        // Label text is the name with "Button" removed, in upper case: StartBattleButton reads
        // STARTBATTLE, and SandboxMap0 reads SANDBOXMAP0.
        simpleButton.ButtonText = Text(name + "Text", go, name.Replace("Button", "").ToUpperInvariant());
        simpleButton.DefaultColor = Color.white;
        simpleButton.HoverColor = Color.green;
        simpleButton.TextColorDefault = Color.black;
        simpleButton.TextColorDisabled = new Color(0.5f, 0.5f, 0.5f);
        // A null action leaves the click unbound, so callers such as MapButtons and the start
        // button can add their own listener.
        if (onClick != null) button.onClick.AddPersistentListener(onClick);
        return button;
    }

    #endregion
}
