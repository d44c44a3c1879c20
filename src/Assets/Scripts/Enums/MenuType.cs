/// <summary>
/// Menu screen kinds, numbered in order with None at value 0.
/// </summary>
public enum MenuType
{
    None,
    Loading,
    Main,
    Campaign,
    Sandbox,
    Options,
    Pause,
    CampaignComplete
}
