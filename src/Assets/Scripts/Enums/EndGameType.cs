/// <summary>
/// The two battle outcomes; UIEndGamePanelManager turns each into a winner message.
/// </summary>
public enum EndGameType
{
    AllZombiesKilled,
    AllHumansKilled
}
