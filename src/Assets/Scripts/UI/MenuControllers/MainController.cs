/*
 * Runs when the menu scene starts: shows a visible cursor confined to the window, opens the
 * campaign-complete menu once when CampaignManager flags it (clearing the flag) or the main menu
 * otherwise, then starts the menu music through a coroutine.
 */
using System.Collections;
using UnityEngine;

public class MainController : MonoBehaviour
{
    #region Unity Methods
    
    void Start()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;

        if (CampaignManager.Instance.ShouldShowCampaignCompleteWindow)
        {
            MenuManager.Instance.OpenMenu(MenuType.CampaignComplete);
            // Clearing the flag makes later returns to the menu open the main menu.
            CampaignManager.Instance.ShouldShowCampaignCompleteWindow = false;
        }
        else
        {
            MenuManager.Instance.OpenMenu(MenuType.Main);
        }

        ManageMusic();
    }

    #endregion Unity Methods

    #region Private Methods
    
    private void ManageMusic()
    {
        StartCoroutine(PlayMenuMusicCoroutine());
    }
    
    #endregion Private Methods
    
    #region Coroutines
    private IEnumerator PlayMenuMusicCoroutine()
    {
        // Waits in real time: the music bus is unmuted after 0.5 s and the menu music starts 0.25
        // s later, whatever the time scale.
        yield return new WaitForSecondsRealtime(0.5f);
        FMODUnity.RuntimeManager.GetBus("bus:/Music").setMute(false);
        yield return new WaitForSecondsRealtime(0.25f);
        FMODManager.Instance.PlayMenuMusic();
    }
    #endregion Coroutines
}
