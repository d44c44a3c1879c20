/*
 * Back only closes the campaign menu through MenuManager; no other menu is opened here.
 */
using UnityEngine;

public class CampaignMenuController : MenuController
{
    public void Back(){
        MenuManager.Instance.CloseMenu();
    }
}
