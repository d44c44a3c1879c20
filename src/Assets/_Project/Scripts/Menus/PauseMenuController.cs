/*
 * Button handlers for the pause menu. Resume and Restart go to the battle controller, Settings
 * stacks the options menu, and Quit unloads the world before returning to the main menu scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenuController : MenuController
{
    public void Resume()
    {
        BattleController.Instance.ResumeGame();
    }

    public void RestartBattle()
    {
        BattleController.Instance.RestartGameFromPauseMenu();
    }

    public void Settings()
    {
        MenuManager.Instance.OpenMenu(MenuType.Options);
    }

    public void Quit()
    {
        BattleController.Instance.UnloadWorld();
        StartCoroutine(QuitCoroutine());
    }

    private IEnumerator QuitCoroutine()
    {
        // Uses unscaled time, so the delay still runs when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.1f);
        
        MenuManager.Instance.OpenMenu(MenuType.Loading);
        
        // Single mode replaces every loaded scene with MainMenu.
        SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
    }
}
