/*
 * Checks battle setup: the card tabs and spawn tool panel, placing humans, zombies, barricades and
 * the baby by clicking cells, erasing and clearing, the army counts and money totals, and when the
 * start button turns on. SetupTests opens the first sandbox map; CampaignSetupTests opens the
 * first campaign map, which brings its own zombies and baby and gives a budget. Placement goes
 * through GameTest's Place helper, which picks a tab and card then left-clicks cells, while drags
 * and cursor checks drive the mouse through Input.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SetupTests : GameTest
{
    public SetupTests() => OpenSandboxMap();

    [Fact]
    public void CardsShowTheirDataAndOpenTheSpawnTool()
    {
        Player.Click("HumansTab");
        Engine.Step();
        // Card texts are found by prefix plus type name: CardName_, CardCost_ and CardIcon_.
        Assert.Equal("REVOLVER", Player.Text("CardName_H_Ranged_Revolver"));
        Assert.Equal("$60", Player.Text("CardCost_H_Ranged_Revolver"));
        Assert.NotNull(Player.Find("CardIcon_H_Ranged_Revolver").GetComponent<Image>().sprite);

        // Selecting a card fills the spawn tool: the revolver shows 100 HP, 40 per second, 12 m
        // range and $60, and this human card brings no brush panel.
        Player.Click("Card_H_Ranged_Revolver");
        Assert.Equal("REVOLVER", Player.Text("UnitNameText"));
        Assert.Equal("100", Player.Text("HPText"));
        Assert.Equal("40.00/s", Player.Text("DPSText"));
        Assert.Equal("12.00m", Player.Text("RangeText"));
        Assert.Equal("$60", Player.Text("SpawnCostText"));
        Assert.StartsWith("Ranged units", Player.Text("UnitDescription"));
        Assert.False(Player.IsShown("BrushPanel"));

        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Runner_Punk");
        Assert.Equal("PUNK", Player.Text("UnitNameText"));
        // Zombie cards show the brush panel; damage per second is shown to two decimals, as
        // 12.73/s for the punk.
        Assert.Equal("12.73/s", Player.Text("DPSText"));
        Assert.True(Player.IsShown("BrushPanel"));

        Player.Click("BarricadesTab");
        Player.Click("Card_High_Hesco");
        Assert.Equal("HIGH HESCO BARRIER", Player.Text("UnitNameText"));
        // Barricade cards hide the damage line.
        Assert.False(Player.IsShown("DPSText"));

        Player.Click("BabyTab");
        Engine.Step();
        Assert.Equal("BABY", Player.Text("CardName_Baby"));
        Assert.Equal("$0", Player.Text("CardCost_Baby"));
        Player.Click("Card_Baby");
        Assert.Equal("BABY", Player.Text("UnitNameText"));
    }

    [Fact]
    public void AClickSpawnsAHumanOnTheHoveredCell()
    {
        Place("Humans", "H_Ranged_Revolver", (250, 255));
        Place("Humans", "H_Melee_Katana", (252, 255));

        // The ranged human lands on the hovered cell with a buffer of three bullets, the first of
        // them asleep.
        var ranged = Humans.Single(h => Entities.HasComponent<HumanRangedData>(h));
        Assert.Equal(PathfindingHelper.GetWorldCellIDFromCellIndex(250, 255), CellOf(ranged));
        var bullets = Entities.GetBuffer<UnitBulletBufferElement>(ranged);
        Assert.Equal(3, bullets.Length);
        Assert.True(Get<BulletTransformData>(bullets[0].Value).IsSleeping);

        // The katana human gets melee data, an empty damage buffer and 220 health.
        var melee = Humans.Single(h => h != ranged);
        Assert.Equal(PathfindingHelper.GetWorldCellIDFromCellIndex(252, 255), CellOf(melee));
        Assert.True(Entities.HasComponent<MeleeData>(melee));
        Assert.Equal(0, Entities.GetBuffer<TargetDamageBufferElement>(melee).Length);
        Assert.Equal(220, Get<HealthData>(melee).HealthValue);
    }

    [Fact]
    public void TheZombieBrushFillsItsCellsButNotObstaclesNorTakenCells()
    {
        Place("Humans", "H_Melee_Baseball", (258, 240));
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_Hobo");
        Player.Click("Brush3");
        Player.LeftClickAt(Player.Cell(258, 240));
        // Worked case: the 3 brush covers x 257 to 259 by z 239 to 241, nine cells, but the
        // baseball human holds the centre, leaving 8 zombies.
        Assert.Equal(8, Zombies.Length);

        // The wall of the first map covers z 246 and 247: only the row z = 245 is free.
        Player.LeftClickAt(Player.Cell(235, 246));
        // Three more on row z 245 make 11; no zombie may stand on a cell whose cost field value is
        // 255, and the count label follows.
        Assert.Equal(11, Zombies.Length);
        Assert.All(Zombies, z => Assert.NotEqual(255, PathfindingManager.Instance.CostField[CellOf(z)]));
        Assert.Equal("ZOMBIES: 11", Player.Text("ZombieNBText"));

        // At the grid's left edge the brush keeps only its cells on the grid: columns 0 to 3.
        Player.Click("Brush5");
        // Worked case: the 5 brush at column 1 spans -1 to 3, cut to 0 to 3: four columns by five
        // rows add 20 zombies, 31 in all.
        Player.LeftClickAt(Player.Cell(1, 400));
        Assert.Equal(31, Zombies.Length);
        // The remainder of the cell ID by 516 is read as the column, checked for the zombies after
        // the first 11.
        Assert.All(Zombies.Skip(11), z => Assert.InRange(CellOf(z) % 516, 0, 3));
    }

    [Fact]
    public void AnEvenBrushFillsTheCellsAroundTheNearestIntersection()
    {
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_Hobo");
        Player.Click("Brush2");
        // Worked case: the point 258.1, 240.2 is nearest the intersection at 258, 240, so the 2
        // brush fills x 257 and 258 by z 239 and 240, compared as spawned positions cut to whole
        // cells.
        Player.LeftClickAt(new Vector3(258.1f, 0f, 240.2f));
        Assert.Equal(new[] { (257, 239), (257, 240), (258, 239), (258, 240) },
            Zombies.Select(z => ((int)Get<UnitTransformData>(z).SpawnedPosition.x, (int)Get<UnitTransformData>(z).SpawnedPosition.z)).OrderBy(c => c));
    }

    [Fact]
    public void TheRotateBrushKeysTurnTheCursor()
    {
        // With no cells given, Place only selects the card; pointing at a cell brings up the
        // cursor character.
        Place("Humans", "H_Melee_Baseball");
        Player.PointAt(Player.Cell(258, 250));
        var cursor = SpawnManager.Instance.SpawnCursorCharacter.transform;
        // E turns the cursor by 90 degrees and Q back by 90, so 90 then two presses of Q gives
        // -90, read as 270.
        Player.Press(KeyCode.E);
        Assert.Equal(90f, cursor.rotation.eulerAngles.y, 2);
        Player.Press(KeyCode.Q);
        Player.Press(KeyCode.Q);
        Assert.Equal(270f, cursor.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void ADragPlacesALineOfBarricadesWithCursorsColouredByPlace()
    {
        Place("Humans", "H_Melee_Baseball", (256, 250));
        Player.Click("BarricadesTab");
        Player.Click("Card_Low_Crate");

        // Pressed on 254, dragged to 262 and back to 260: the line of cursors must shrink to the
        // seven cells 254 to 260.
        Player.PointAt(Player.Cell(254, 250));
        Input.SetMouseButton(0, true);
        Engine.Step();
        // Dragged too far, then back: the cursors follow the line.
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(Player.Cell(262, 250)));
        Engine.Step();
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(Player.Cell(260, 250)));
        Engine.Step();
        var cursors = SpawnManager.Instance.GetComponentsInChildren<MeshRenderer>();
        // Cursor centres sit half a cell past the cell index, hence the 0.5 taken off before
        // rounding.
        Assert.Equal(Enumerable.Range(254, 7), cursors.Select(c => Mathf.RoundToInt(c.transform.position.x - 0.5f)).OrderBy(x => x));
        // Only the cursor over the baseball human at 256 uses the NonValid material.
        Assert.Equal(1, cursors.Count(c => c.material.name == "NonValid"));
        Assert.Equal("NonValid", cursors.Single(c => Mathf.RoundToInt(c.transform.position.x - 0.5f) == 256).material.name);
        Input.SetMouseButton(0, false);
        Engine.Step();

        // On release the six valid cells get crates, skipping 256, and the humans total counts
        // them with the baseball human.
        Assert.Equal(6, Barricades.Length);
        Assert.Equal(new[] { 254, 255, 257, 258, 259, 260 }, Barricades.Select(b => (int)Get<BarricadeTransformData>(b).CenterPosition.x).OrderBy(x => x));
        Assert.Equal("$160", Player.Text("HumansTotalText"));
    }

    [Fact]
    public void TheBabyIsPlacedOnceAndMarked()
    {
        Place("Humans", "H_Melee_Baseball", (250, 262));
        // The baby is refused on the wall cell at 235, 246 and on the cell the human holds, so
        // neither click places it.
        Place("Baby", "Baby", (235, 246), (250, 262));
        Assert.False(SpawnManager.Instance.IsBabySpawned());
        Assert.False(Player.IsShown("BabyMarker"));

        Player.Click("ClearHumansButton");
        // Once the humans are cleared, the baby goes to 258, 262 and its marker shows.
        Player.LeftClickAt(Player.Cell(258, 262));
        Assert.True(SpawnManager.Instance.IsBabySpawned());
        Assert.True(Player.IsShown("BabyMarker"));

        // A second click moves the one baby rather than adding one; only root objects are counted,
        // and baby and marker both sit at 250.5, the cell's centre.
        Player.LeftClickAt(Player.Cell(250, 262));
        Player.PointAt(Player.Cell(250, 270));
        Engine.Step();
        var babies = Object.FindObjectsOfType<BabyController>().Where(b => b.transform.parent == null).ToArray();
        Assert.Single(babies);
        Assert.Equal(250.5f, babies[0].transform.position.x);
        Assert.Equal(250.5f, Player.Find("BabyMarker").transform.position.x);
    }

    [Fact]
    public void ARightClickErasesAndTheClearButtonsEmptyTheirGroup()
    {
        Place("Humans", "H_Ranged_Revolver", (250, 255), (252, 255));
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_Infected");
        Player.Click("Brush3");
        Player.LeftClickAt(Player.Cell(258, 236));
        Place("Barricades", "High_Crate", (250, 250), (252, 250));
        // Worked totals: two revolvers at $60 and two high crates make $200, so a crate costs $40;
        // nine infected at $90 cost $10 each.
        Assert.Equal("HUMANS: 2", Player.Text("HumansNBText"));
        Assert.Equal("$200", Player.Text("HumansTotalText"));
        Assert.Equal("$90", Player.Text("ZombieTotalText"));

        Player.Click("HumansTab");
        Player.Click("Card_H_Ranged_Revolver");
        // A right click erases the selected kind on that cell: one revolver less gives $140, then
        // one crate less $100.
        Player.RightClickAt(Player.Cell(250, 255));
        Assert.Single(Humans);
        Assert.Equal("HUMANS: 1", Player.Text("HumansNBText"));
        Assert.Equal("$140", Player.Text("HumansTotalText"));

        Player.Click("BarricadesTab");
        Player.Click("Card_High_Crate");
        Player.RightClickAt(Player.Cell(252, 250));
        Assert.Single(Barricades);
        Assert.Equal("$100", Player.Text("HumansTotalText"));

        Place("Baby", "Baby", (258, 262));
        // A right click also removes the baby and, after a step, hides its marker.
        Player.RightClickAt(Player.Cell(258, 262));
        Engine.Step();
        Assert.False(SpawnManager.Instance.IsBabySpawned());
        Assert.False(Player.IsShown("BabyMarker"));

        // Each clear button empties only its own group: barricades bring the humans total to $60,
        // zombies zero their count and total, and humans zero the spawned count too.
        Player.Click("ClearBarricadesButton");
        Assert.Empty(Barricades);
        Assert.Equal("$60", Player.Text("HumansTotalText"));
        Player.Click("ClearZombiesButton");
        Assert.Empty(Zombies);
        Assert.Equal("ZOMBIES: 0", Player.Text("ZombieNBText"));
        Assert.Equal("$0", Player.Text("ZombieTotalText"));
        Player.Click("ClearHumansButton");
        Assert.Empty(Humans);
        Assert.Equal("HUMANS: 0", Player.Text("HumansNBText"));
        Assert.Equal(0, BattleController.Instance.NbHumansSpawned);
    }

    [Fact]
    public void TheStartButtonWaitsForEachObjective()
    {
        // With nothing placed the start button is off and each objective text is in normal style.
        var start = Player.Find("StartBattleButton").GetComponent<Button>();
        Engine.Step();
        Assert.False(start.interactable);
        Assert.Equal(FontStyles.Normal, Player.Find("PlaceBabyText").GetComponent<TextMeshProUGUI>().fontStyle);

        // Each objective met strikes through its text; the button stays off until a zombie joins
        // the baby and the human.
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Baseball", (258, 255));
        Assert.False(start.interactable);
        Assert.Equal(FontStyles.Strikethrough, Player.Find("PlaceBabyText").GetComponent<TextMeshProUGUI>().fontStyle);
        Assert.Equal(FontStyles.Strikethrough, Player.Find("PlaceHumansText").GetComponent<TextMeshProUGUI>().fontStyle);
        Assert.Equal(FontStyles.Normal, Player.Find("PlaceZombiesText").GetComponent<TextMeshProUGUI>().fontStyle);

        Place("Zombies", "Z_Walker_Infected", (258, 240));
        Assert.True(start.interactable);
        Assert.Equal(FontStyles.Strikethrough, Player.Find("PlaceZombiesText").GetComponent<TextMeshProUGUI>().fontStyle);
    }
}

public class CampaignSetupTests : GameTest
{
    /// <summary>
    /// Each campaign test opens campaign map 0 first.
    /// </summary>
    public CampaignSetupTests() => OpenCampaignMap();

    [Fact]
    public void TheCampaignPlacesTheMapsArmiesAndPaysFromTheBudget()
    {
        // The campaign map brings six zombies and a baby; the zombie and baby tabs and the zombie
        // clear button are hidden, snipers are offered and the budget is $300.
        Assert.Equal(6, Zombies.Length);
        Assert.True(SpawnManager.Instance.IsBabySpawned());
        Assert.False(Player.IsShown("ZombiesTab"));
        Assert.False(Player.IsShown("BabyTab"));
        Assert.False(Player.IsShown("ClearZombiesButton"));
        Assert.True(Player.IsShown("Card_H_Ranged_Sniper"));
        Assert.Equal("$300", Player.Text("BudgetText"));

        // Two snipers spend all $300, so each costs $150.
        Place("Humans", "H_Ranged_Sniper", (250, 255), (252, 255));
        Assert.Equal(2, Humans.Length);
        Assert.Equal("$0", Player.Text("BudgetText"));

        // A third sniper is refused for lack of money, and the budget text turns off until it
        // shows again.
        Player.LeftClickAt(Player.Cell(254, 255));
        Assert.Equal(2, Humans.Length);
        Assert.False(Player.Find("BudgetText").GetComponent<TextMeshProUGUI>().enabled);

        // Erasing one sniper refunds its $150.
        Player.RightClickAt(Player.Cell(250, 255));
        Assert.Single(Humans);
        Player.RunUntil(() => Player.Find("BudgetText").GetComponent<TextMeshProUGUI>().enabled);
        Assert.Equal("$150", Player.Text("BudgetText"));

        // The map's zombies and baby stay: a right click does not erase them in the campaign.
        Player.RightClickAt(Player.Cell(258, 236));
        Player.RightClickAt(Player.Cell(258, 262));
        Engine.Step();
        Assert.Equal(6, Zombies.Length);
        Assert.True(SpawnManager.Instance.IsBabySpawned());

        // Two high hesco barriers take $150 down to $30, so each costs $60; clearing barricades
        // and humans refunds all $300.
        Place("Barricades", "High_Hesco", (250, 250), (251, 250));
        Assert.Equal("$30", Player.Text("BudgetText"));
        Player.Click("ClearBarricadesButton");
        Player.Click("ClearHumansButton");
        Assert.Equal("$300", Player.Text("BudgetText"));
    }
}
