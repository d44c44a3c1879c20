/// <summary>
/// The two game phases, BattleSetup at 0 and Battle at 1.
/// </summary>
public enum GameState
{
    BattleSetup,
    Battle
}
