/*
 * Drives one sandbox game from start to finish. It boots Scenes and goes from the main menu to the
 * first sandbox map. It picks cards to place a baby, four humans, zombies with the size-3 brush
 * and a dragged line of crates, then starts the battle and runs frames until the end panel shows.
 * Each step goes through Player, which steps the engine itself, and every label it reads back is
 * an object name that Scenes builds.
 */
using System;
using UnityEngine;

/// <summary>
/// Starts the game as the engine would, then plays one sandbox battle through the UI, the mouse and the keys,
/// printing what the screens show.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // Stored preferences go to one fixed file in the temporary folder, which every run reuses.
        PlayerPrefs.Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZombiesVsHumans.PlayerPrefs.txt");
        Scenes.Start();
        Engine.Step();
        Console.WriteLine($"Menu: {MenuManager.Instance.CurrentMenuType}, version {Player.Text("VersionText")}");

        Player.Click("SandboxButton");
        Console.WriteLine($"Menu: {MenuManager.Instance.CurrentMenuType}, first map: {Player.Text("SandboxMap0Text")}");
        Player.Click("SandboxMap0");
        // Two more frames pass after the map click before the active scene name is printed.
        Engine.Steps(2);
        Console.WriteLine($"Scene: {Engine.ActiveScene}");

        Player.Click("BabyTab");
        Player.Click("Card_Baby");
        ShowSpawnTool();
        // Cell (258, 262) has its centre at (258.5, 0, 262.5), and the baby is placed there.
        Player.LeftClickAt(Player.Cell(258, 262));

        Player.Click("HumansTab");
        Player.Click("Card_H_Ranged_Revolver");
        ShowSpawnTool();
        // Three revolver humans are placed along row 255, at x = 255, 258 and 261.
        foreach (int x in new[] { 255, 258, 261 }) Player.LeftClickAt(Player.Cell(x, 255));
        Player.Click("Card_H_Melee_Baseball");
        ShowSpawnTool();
        Player.LeftClickAt(Player.Cell(258, 253));
        ShowArmies();

        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_Infected");
        ShowSpawnTool();
        Player.Click("Brush3");
        Player.LeftClickAt(Player.Cell(258, 238));
        Player.LeftClickAt(Player.Cell(252, 236));
        ShowArmies();

        Player.Click("BarricadesTab");
        Player.Click("Card_Low_Crate");
        ShowSpawnTool();
        Player.Drag(Player.Cell(254, 250), Player.Cell(262, 250));
        ShowArmies();

        Player.Click("StartBattleButton");
        // The start text must show before Tab is pressed; RunUntil throws if it does not show
        // within 36000 frames.
        Player.RunUntil(() => Player.IsShown("StartBattleText"));
        Console.WriteLine(Player.Text("StartBattleText"));
        Player.Press(KeyCode.Tab);
        // The count starts after the two frames of the Tab press, so it covers only the battle.
        int frames = Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Console.WriteLine($"After {frames} frames: {Player.Text("EndGameText").Replace("\n", " - ")}");
        var battle = BattleController.Instance;
        Console.WriteLine($"Dead: {battle.NbHumansDead}/{battle.NbHumansSpawned} humans, {battle.NbZombiesDead}/{battle.NbZombiesSpawned} zombies, "
            + $"{battle.NbBarricadesDead}/{battle.NbBarricadesSpawned} barricades");
        return 0;
    }

    private static void ShowSpawnTool()
    {
        Console.WriteLine($"Spawn tool: {Player.Text("UnitNameText")} {Player.Text("SpawnCostText")}");
    }

    private static void ShowArmies()
    {
        Console.WriteLine($"{Player.Text("HumansNBText")} {Player.Text("HumansTotalText")}  {Player.Text("ZombieNBText")} {Player.Text("ZombieTotalText")}");
    }
}
