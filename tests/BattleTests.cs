/*
 * Drives the game end to end through a test harness. Each case lays out a map by grid cell, with
 * Place or with editor clicks, and then starts the battle. It advances frames with Engine.Step,
 * Engine.Steps or Player.RunUntil and checks entity component data (health, transforms, targets,
 * animation clips) together with shown panels, FMOD one-shots and particles. BattleTests cases
 * open the sandbox map, while CampaignBattleTests opens a campaign map and follows a win into the
 * next map and a restart. Sounds and particles are checked a frame or two after the event that
 * causes them.
 */
using System.Linq;
using FMODUnity;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every case here begins on a
    /// freshly opened sandbox map.
    /// </summary>
    public BattleTests() => OpenSandboxMap();

    /// <summary>
    /// Turns grid indices into the world cell ID that indexes PathfindingManager's FlowField.
    /// </summary>
    private static int Cell(int x, int z) => PathfindingHelper.GetWorldCellIDFromCellIndex(x, z);

    [Fact]
    public void TheStartButtonLoadsTheBattleAndTabStartsIt()
    {
        SetUpSmallBattle();
        // The click hides the setup panel and shows the loading panel at once, but the battle
        // scene only appears after the next step.
        Player.Click("StartBattleButton");
        Assert.False(Player.IsShown("BattleSetupPanel"));
        Assert.True(Player.IsShown("LoadingPanel"));
        Assert.False(Player.IsShown("StartBattleText"));

        Engine.Step();
        Assert.False(Player.IsShown("LoadingPanel"));
        Assert.True(Player.IsShown("StartBattleText"));
        // The flow field is already filled before Tab is pressed: at cell (258, 240) it is the
        // unit vector along +z.
        Assert.Equal(new float3(0f, 0f, 1f), PathfindingManager.Instance.FlowField[Cell(258, 240)]);
        Assert.False(Player.IsShown("InBattleLeftPanel"));

        // Tab alone starts the battle. It swaps the start text for the in-battle panel, fires the
        // BT_Begin one-shot and leaves exactly one playing instance each of the battle music and
        // the ambience loop.
        Player.Press(KeyCode.Tab);
        Assert.True(BattleController.Instance.BattleStarted);
        Assert.False(Player.IsShown("StartBattleText"));
        Assert.True(Player.IsShown("InBattleLeftPanel"));
        Assert.Contains(RuntimeManager.OneShots, s => s.path == "event:/2D/Battle/BT_Begin");
        Assert.True(RuntimeManager.Instances.Single(i => i.Path == FMODManager.Instance.BattleMusicEvent).IsPlaying);
        Assert.True(RuntimeManager.Instances.Single(i => i.Path == FMODManager.Instance.AmbienceLoopEvent).IsPlaying);
    }

    [Fact]
    public void ZombiesGoAroundObstaclesTowardTheBabyAndKeepApart()
    {
        // The wall of the first map stands between the runners and the baby; the only human is far away.
        Place("Baby", "Baby", (237, 262));
        // The only human is placed this far off so it does not pull the zombies aside.
        Place("Humans", "H_Melee_Baseball", (300, 280));
        Place("Zombies", "Z_Runner_Punk", (236, 238), (237, 238), (238, 238));
        StartBattle();

        // Each runner passes the wall (x 228 to 246, z 246 to 248) at one of its ends, and all reach the baby.
        var baby = new float3(237.5f, 0f, 262.5f);
        // NaN marks a runner that has not yet passed the wall's far side at z 248. The first x
        // seen beyond it is kept, and the check after the run treats x between 228.5 and 245.5 as
        // going through the wall.
        var crossedAt = Zombies.ToDictionary(z => z, z => float.NaN);
        Player.RunUntil(() =>
        {
            foreach (var z in Zombies)
            {
                var p = Get<UnitTransformData>(z).Position;
                if (float.IsNaN(crossedAt[z]) && p.z > 248f) crossedAt[z] = p.x;
            }
            // The baby's cell (237, 262) has its centre at (237.5, 262.5), so each runner must end
            // within 4 units of that point.
            return Zombies.All(z => math.distance(Get<UnitTransformData>(z).Position, baby) < 4f);
        }, 3000);
        Assert.All(crossedAt.Values, x => Assert.True(x < 228.5f || x > 245.5f, $"crossed the wall at x = {x}"));

        var positions = Zombies.Select(z => Get<UnitTransformData>(z).Position).ToArray();
        // Every pair of runners must stay more than 0.4 units apart once they arrive, which shows
        // they keep their distance instead of stacking.
        for (int i = 0; i < positions.Length; i++)
            for (int j = i + 1; j < positions.Length; j++)
                Assert.True(math.distance(positions[i], positions[j]) > 0.4f);
    }

    [Fact]
    public void ZombiesStopAtAHumanAndHitWhenTheirAttackClipReachesItsHit()
    {
        Place("Baby", "Baby", (258, 262));
        // Near the camera, where the hits are seen and heard.
        Place("Humans", "H_Melee_Baseball", (258, 232));
        // The human starts at 150 health and the riot cop at 200, so the first drop below each
        // value marks the first hit landed.
        Place("Zombies", "Z_Walker_RiotCop", (258, 228));
        StartBattle();

        var human = Humans.Single();
        var zombie = Zombies.Single();
        Player.RunUntil(() => Get<HealthData>(human).HealthValue < 150, 1200);

        var clip = Get<TextureAnimatorData>(zombie);
        Assert.Equal(TextureAnimatorSystem.AttackAnimationId, clip.CurrentAnimationId);
        // The hit lands only once the attack clip is at least halfway through.
        Assert.True(clip.AnimationNormalizedTime >= 0.5f);
        // Exactly one riot cop hit has landed: 150 − 25 = 125. The zombie has also stopped (zero
        // velocity) within 2 units of the human.
        Assert.Equal(150 - 25, Get<HealthData>(human).HealthValue);
        Assert.Equal(float3.zero, Get<RigidbodyData>(zombie).Velocity);
        Assert.True(math.distance(Get<UnitTransformData>(zombie).Position, Get<UnitTransformData>(human).Position) < 2f);

        // The human strikes back the same way.
        Player.RunUntil(() => Get<HealthData>(zombie).HealthValue < 200, 600);
        // One baseball hit takes 45 from the riot cop: 200 − 45 = 155.
        Assert.Equal(200 - 45, Get<HealthData>(zombie).HealthValue);
        Assert.Equal(TextureAnimatorSystem.AttackAnimationId, Get<TextureAnimatorData>(human).CurrentAnimationId);
        // Two more frames pass before the melee hit sound and the blood particle are looked for.
        Engine.Steps(2);
        Assert.Contains(RuntimeManager.OneShots, s => s.path == FMODManager.Instance.MeleeHitEvent);
        Assert.Contains(ParticleManager.Instance.GetComponentsInChildren<FXParticle>(), p => p.FXType == ParticleFXType.Blood);
    }

    [Fact]
    public void AMeleeStrikeSharesItsDamageAmongTheZombiesInItsArc()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Katana", (258, 240));
        Place("Zombies", "Z_Walker_Hobo", (257, 236), (258, 236), (259, 236));
        StartBattle();

        Player.RunUntil(() => Zombies.Any(z => Get<HealthData>(z).HealthValue < 70), 1200);
        // Damage per hurt zombie, largest first, measured from the hobo's 70 health. A value of
        // 110 means the most hurt one is left at −40, and the next one at 70 − 40 = 30.
        var hurt = Zombies.Select(z => 70 - Get<HealthData>(z).HealthValue).Where(d => d > 0).OrderByDescending(d => d).ToArray();
        Assert.True(hurt.Length >= 2, "one strike hurts several zombies");
        Assert.Equal(70 + 40, hurt[0]);
        Assert.Equal(40, hurt[1]);
    }

    [Fact]
    public void ZombiesAttackABarricadeInTheirWayUntilItFalls()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Baseball", (300, 280));
        // The three pallets form a row across the riot cop's path to the baby.
        Place("Barricades", "Low_Pallet", (257, 233), (258, 233), (259, 233));
        Place("Zombies", "Z_Walker_RiotCop", (258, 230));
        StartBattle();

        Player.RunUntil(() => BattleController.Instance.NbBarricadesDead == 1, 3000);
        Engine.Steps(2);
        // The fallen barricade has health at or below 0 and is no longer drawn, and its
        // destruction sound and dust particle follow two frames later.
        Assert.Contains(Barricades, b => Get<HealthData>(b).HealthValue <= 0 && Get<BarricadeTransformData>(b).PreventDrawing);
        Assert.Contains(RuntimeManager.OneShots, s => s.path == FMODManager.Instance.BarricadeDestroyedEvent);
        Assert.Contains(ParticleManager.Instance.GetComponentsInChildren<FXParticle>(), p => p.FXType == ParticleFXType.Barricade_Dust_2x2);
    }

    [Fact]
    public void HumansSeeZombiesOnlyInLineOfSight()
    {
        Place("Baby", "Baby", (258, 270));
        // Behind the wall, behind a high crate, over a low crate.
        Place("Humans", "H_Ranged_Revolver", (237, 251), (252, 255), (266, 255));
        Place("Barricades", "High_Crate", (252, 252));
        Place("Barricades", "Low_Crate", (266, 252));
        Place("Zombies", "Z_Walker_Hobo", (237, 243), (252, 249), (266, 249));
        StartBattle();
        // A few frames let targeting run. −1 means no target: the wall and the high crate hide
        // their zombies, while the low crate does not.
        Engine.Steps(3);

        var targets = Humans.OrderBy(h => Get<UnitTransformData>(h).Position.x).Select(h => Get<TargetData>(h).TargetEntityIndex).ToArray();
        Assert.Equal(-1, targets[0]);
        Assert.Equal(-1, targets[1]);
        Assert.True(targets[2] > -1);
    }

    [Fact]
    public void HumansTargetTheNearestZombieAndASniperBulletHurtsItOnce()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Ranged_Sniper", (258, 255));
        // From the sniper at (258, 255), the distances are about 18.0 to (248, 240), 9.8 to (262,
        // 246) and 22 to (258, 233). The target should therefore be the middle zombie's cell
        // centre (262.5, 246.5).
        Place("Zombies", "Z_Walker_Hobo", (248, 240), (262, 246), (258, 233));
        StartBattle();
        Engine.Steps(2);

        var target = Get<TargetData>(Humans.Single());
        Assert.True(math.distance(new float3(262.5f, 0f, 246.5f), target.TargetPosition) < 0.5f);

        // The sniper's bullet pierces the zombie it kills, and hurts it once.
        Player.RunUntil(() => Zombies.Any(z => Get<HealthData>(z).HealthValue <= 0), 600);
        // 70 − 120 = −50: the lowest health is exactly one sniper hit below the hobo's 70, so the
        // piercing bullet did not strike it twice.
        Assert.Equal(70 - 120, Zombies.Min(z => Get<HealthData>(z).HealthValue));
    }

    [Fact]
    public void AShotgunFansItsBulletsEvenlyAroundItsTargetAndTheMapsEdgeStopsThem()
    {
        Place("Baby", "Baby", (12, 250));
        Place("Humans", "H_Ranged_Shotgun", (4, 250));
        // The zombie stands on cell x 0, the grid's western edge, so pellets that miss head
        // straight off the map.
        Place("Zombies", "Z_Walker_Hobo", (0, 250));
        StartBattle();

        var bullets = With<BulletTransformData>();
        Player.RunUntil(() => bullets.Any(b => !Get<BulletTransformData>(b).IsSleeping), 600);
        var aim = Get<TargetData>(Humans.Single()).TargetPosition - Get<UnitTransformData>(Humans.Single()).Position;
        // Each angle is the signed angle in degrees between the aim and a flying bullet's forward
        // in the XZ plane, from atan2 of their cross and dot products.
        var angles = bullets.Select(b => Get<BulletTransformData>(b)).Where(b => !b.IsSleeping)
            .Select(b => System.MathF.Atan2(aim.x * b.Forward.z - aim.z * b.Forward.x, aim.x * b.Forward.x + aim.z * b.Forward.z) * 180f / System.MathF.PI)
            .OrderBy(a => a).ToArray();
        // Five pellets: the middle one on the aim to one decimal place, the outer two mirrored,
        // and the widest between 9 and 12 degrees.
        Assert.Equal(5, angles.Length);
        Assert.Equal(0f, angles[2], 1);
        Assert.Equal(-angles[0], angles[4], 1);
        Assert.InRange(angles[4], 9f, 12f);

        // The pellets that miss fly west and stop as they leave the grid.
        float west = float.MaxValue;
        Player.RunUntil(() =>
        {
            // west holds the smallest x any bullet's detection end point has reached over all
            // frames, starting from float.MaxValue. It must stay above −0.1, just past the grid
            // edge at x 0.
            west = bullets.Select(b => Get<BulletTransformData>(b).LastFrameDetectionEndPoint.x).Append(west).Min();
            return bullets.All(b => Get<BulletTransformData>(b).IsSleeping);
        }, 120);
        Assert.True(west > -0.1f, $"a bullet flew on to x = {west}");
    }

    [Fact]
    public void BulletsFlyHitAndKill()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Ranged_Revolver", (258, 240));
        Place("Zombies", "Z_Walker_Hobo", (258, 233));
        StartBattle();

        var zombie = Zombies.Single();
        var bullets = With<BulletTransformData>();
        Player.RunUntil(() => bullets.Any(b => !Get<BulletTransformData>(b).IsSleeping), 600);
        var flying = bullets.First(b => !Get<BulletTransformData>(b).IsSleeping);
        // The revolver at z 240 fires south toward the zombie at z 233, so a flying bullet's z
        // must drop each frame.
        float z = Get<BulletTransformData>(flying).Position.z;
        Engine.Step();
        Assert.True(Get<BulletTransformData>(flying).Position.z < z);
        Engine.Step();
        Assert.Contains(RuntimeManager.OneShots, s => s.path == FMODManager.Instance.HumanFireEvent);

        Player.RunUntil(() => Get<HealthData>(zombie).HealthValue < 70, 120);
        // One revolver bullet takes 40: 70 − 40 = 30. The bullet is put to sleep by the hit.
        Assert.Equal(70 - 40, Get<HealthData>(zombie).HealthValue);
        Assert.True(Get<BulletTransformData>(flying).IsSleeping);

        Engine.Steps(2);
        Assert.Contains(ParticleManager.Instance.GetComponentsInChildren<FXParticle>(), p => p.FXType == ParticleFXType.Blood);
        Player.RunUntil(() => BattleController.Instance.NbZombiesDead == 1, 600);
        // The death clip is set one frame after the death is counted.
        Engine.Step();
        Assert.Equal(TextureAnimatorSystem.DeathAnimationId, Get<TextureAnimatorData>(zombie).CurrentAnimationId);
    }

    [Fact]
    public void ARocketHurtsEveryZombieInItsZone()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Ranged_RPG", (258, 255));
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_RiotCop");
        Player.Click("Brush3");
        // The card and brush are chosen in the editor before clicking the cell. At least three
        // zombies must then lose exactly 60 (200 to 140) to the same rocket.
        Player.LeftClickAt(Player.Cell(258, 238));
        StartBattle();

        Player.RunUntil(() => Zombies.Any(z => Get<HealthData>(z).HealthValue < 200), 1200);
        Assert.True(Zombies.Count(z => Get<HealthData>(z).HealthValue == 200 - 60) >= 3);
        Engine.Steps(2);
        Assert.Contains(RuntimeManager.OneShots, s => s.path == FMODManager.Instance.ExplosionEvent);
    }

    [Fact]
    public void TheEndPanelSaysWhoWonAfterItsDelayAndTimeFreezes()
    {
        SetUpSmallBattle();
        StartBattle();

        Player.RunUntil(() => BattleController.Instance.NbZombiesDead == 9);
        Assert.False(Player.IsShown("EndGamePanel"));
        // RunUntil returns how many frames it ran. The end panel waits 85 to 95 frames after the
        // ninth zombie dies, then freezes time by setting timeScale to 0.
        int frames = Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Assert.InRange(frames, 85, 95);
        Assert.Equal("HUMANS WIN!\nPRESS TAB TO RESET THE BATTLE", Player.Text("EndGameText"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains(RuntimeManager.OneShots, s => s.path == FMODManager.Instance.EndBattleBoomEvent);
    }

    [Fact]
    public void ZombiesWinWhenEveryHumanIsDead()
    {
        Place("Baby", "Baby", (258, 262));
        Place("Humans", "H_Melee_Baseball", (258, 250));
        Player.Click("ZombiesTab");
        Player.Click("Card_Z_Walker_RiotCop");
        Player.Click("Brush3");
        Player.LeftClickAt(Player.Cell(258, 246));
        StartBattle();

        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        // Exactly one human died, and the end text names the zombies as winners.
        Assert.Equal(1, BattleController.Instance.NbHumansDead);
        Assert.StartsWith("ZOMBIES WIN!", Player.Text("EndGameText"));
    }

    [Fact]
    public void TabAfterTheEndPutsEverythingBackAndTheBattleCanBePlayedAgain()
    {
        SetUpSmallBattle();
        Place("Barricades", "Low_Crate", (258, 250));
        // Spawn positions are recorded before the battle starts, so the reset can be checked
        // against them.
        var spawned = Zombies.ToDictionary(z => z, z => Get<UnitTransformData>(z).Position);
        StartBattle();
        Player.RunUntil(() => Player.IsShown("EndGamePanel"));

        Player.Press(KeyCode.Tab);
        Engine.Step();
        Assert.True(Player.IsShown("BattleSetupPanel"));
        Assert.False(Player.IsShown("EndGamePanel"));
        // After the reset, the game is back in setup at normal time scale with no deaths. The same
        // nine zombies are back on their spawn cells with health 80, not counted dead, and every
        // bullet is asleep.
        Assert.Equal(GameState.BattleSetup, BattleController.Instance.GameState);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, BattleController.Instance.NbZombiesDead);
        Assert.Equal(9, BattleController.Instance.NbZombiesSpawned);
        Assert.All(Zombies, z =>
        {
            Assert.Equal(spawned[z], Get<UnitTransformData>(z).Position);
            Assert.Equal(70 + 10, Get<HealthData>(z).HealthValue);
            Assert.False(Get<DeathCountData>(z).DeathCounted);
        });
        Assert.All(With<BulletTransformData>(), b => Assert.True(Get<BulletTransformData>(b).IsSleeping));

        // Tab within the end panel's delay: the battle just reset shows no panel and its time runs on.
        StartBattle();
        Player.RunUntil(() => BattleController.Instance.NbZombiesDead == 9);
        Player.Press(KeyCode.Tab);
        Engine.Steps(120);
        Assert.False(Player.IsShown("EndGamePanel"));
        Assert.Equal(1f, Time.timeScale);
    }
}

public class CampaignBattleTests : GameTest
{
    [Fact]
    public void WinningACampaignMapThenTabLoadsTheNextMap()
    {
        OpenCampaignMap();
        // Two revolvers win the first campaign map, and the end text then offers to continue the
        // campaign.
        Place("Humans", "H_Ranged_Revolver", (256, 255), (260, 255));
        StartBattle();
        Player.RunUntil(() => Player.IsShown("EndGamePanel"));
        Assert.Equal("HUMANS WIN!\nPRESS TAB TO CONTINUE THE CAMPAIGN", Player.Text("EndGameText"));

        Player.Press(KeyCode.Tab);
        Engine.Step();
        // One step after Tab, Map_Downtown is loaded as map and progression 1, with six
        // Z_Runner_Punk zombies, no humans and a $400 budget.
        Assert.Equal("Map_Downtown", Engine.ActiveScene);
        Assert.Equal(1, CampaignManager.Instance.GetCurrentMapIndex());
        Assert.Equal(1, CampaignManager.Instance.GetCurrentCampaignProgression());
        Assert.Equal(6, Zombies.Length);
        Assert.All(Zombies, z => Assert.Equal((int)UnitType.Z_Runner_Punk, Get<UnitCaracData>(z).UnitType));
        Assert.Empty(Humans);
        Assert.Equal("$400", Player.Text("BudgetText"));

        // The progression is kept for the next start.
        Restart();
        // After Restart, the campaign screen's first map button is interactable.
        Player.Click("CampaignButton");
        Assert.True(Player.Find("CampaignMap1").GetComponent<UnityEngine.UI.Button>().interactable);
    }
}
