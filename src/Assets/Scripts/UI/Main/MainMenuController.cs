/*
 * Handles the main menu buttons. Campaign and sandbox set the campaign flag before opening their
 * menu, options opens the options menu, and exit quits the application.
 */
using UnityEngine;

public class MainMenuController : MenuController
{
    #region Unity Methods
    void Start()
    {
    }
    #endregion Unity Methods



    #region Buttons Methods
    public void Campaign ()
	{
        CampaignManager.Instance.IsCampaign = true;
        MenuManager.Instance.OpenMenu(MenuType.Campaign);
    }

    public void Sandbox()
    {
        CampaignManager.Instance.IsCampaign = false;
        MenuManager.Instance.OpenMenu(MenuType.Sandbox);
    }

    public void Options ()
	{
		MenuManager.Instance.OpenMenu (MenuType.Options);
	}

	public void Exit ()
	{
        // Application.Quit has no effect when running in the editor.
        Application.Quit();
	}
    #endregion Buttons Methods
}
