/*
 * Back closes the campaign-complete menu and opens the main menu in its place.
 */
using UnityEngine;

public class CampaignCompleteMenuController : MenuController
{
    public void Back()
    {
        MenuManager.Instance.CloseMenu();
        MenuManager.Instance.OpenMenu(MenuType.Main);
    }
}
