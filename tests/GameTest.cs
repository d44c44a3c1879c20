using System;
using System.IO;
using Unity.Entities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh, as the example does, with its own PlayerPrefs file.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Each test object gets its own PlayerPrefs file under the temp folder, so values saved by one
    /// test never reach another. Dispose deletes it.
    /// </summary>
    private readonly string _prefsPath = Path.Combine(Path.GetTempPath(), "zvh-tests-" + Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Engine.Reset();
        // The path is set after the reset and before Scenes.Start, so the settings read at start
        // come from this test's file.
        PlayerPrefs.Path = _prefsPath;
        Scenes.Start();
        // One frame runs before the test starts clicking.
        Engine.Step();
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(_prefsPath);
    }

    /// <summary>Ends the program and starts it again, keeping what PlayerPrefs saved.</summary>
    protected void Restart()
    {
        Engine.Reset();
        // This is the same file the constructor used, so only what was saved before the restart
        // comes back.
        PlayerPrefs.Path = _prefsPath;
        Scenes.Start();
        Engine.Step();
    }

    protected static void OpenSandboxMap(int mapIndex = 0)
    {
        Player.Click("SandboxButton");
        Player.Click("SandboxMap" + mapIndex);
        Engine.Steps(2);
    }

    protected static void OpenCampaignMap()
    {
        Player.Click("CampaignButton");
        Player.Click("CampaignMap0");
        Engine.Steps(2);
    }

    /// <summary>Selects a card in its tab and left-clicks each cell.</summary>
    protected static void Place(string tab, string card, params (int X, int Z)[] cells)
    {
        Player.Click(tab + "Tab");
        Player.Click("Card_" + card);
        foreach (var (x, z) in cells) Player.LeftClickAt(Player.Cell(x, z));
    }

    /// <summary>A baby, two revolvers and a block of nine walkers: the smallest battle the start button takes.</summary>
    protected static void SetUpSmallBattle()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Ranged_Revolver", (256, 255), (260, 255));
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_Infected");
        // Brush3 covers a 3 by 3 block centred on the clicked cell: nine walkers.
        Player.Click("Brush3");
        Player.LeftClickAt(Player.Cell(258, 240));
    }

    /// <summary>Clicks the start button and Tab once the battle is loaded.</summary>
    protected static void StartBattle()
    {
        Player.Click("StartBattleButton");
        Player.RunUntil(() => Player.IsShown("StartBattleText"));
        Player.Press(KeyCode.Tab);
    }

    protected static EntityManager Entities => World.Active.EntityManager;

    /// <summary>
    /// This is a snapshot taken at the call. Entities spawned or destroyed afterwards are not in
    /// it.
    /// </summary>
    protected static Entity[] With<T>() => Entities.CreateEntityQuery(typeof(T)).ToEntityArray(Unity.Collections.Allocator.Temp).ToArray();

    protected static T Get<T>(Entity entity) where T : struct, IComponentData => Entities.GetComponentData<T>(entity);

    protected static int CellOf(Entity unit) => PathfindingHelper.GetWorldCellIDFromWorldPosition(Get<UnitTransformData>(unit).Position);

    protected static Entity[] Zombies => With<ZombieData>();
    protected static Entity[] Humans => With<HumanData>();
    protected static Entity[] Barricades => With<BarricadeTransformData>();
}
