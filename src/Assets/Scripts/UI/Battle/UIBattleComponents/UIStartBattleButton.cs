/*
 * Each frame during battle setup, enables the start button only when the baby is spawned and at
 * least one zombie and one human are spawned. It mirrors those three checks into the setup
 * objectives display, and clicking tells BattleController the player is ready.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIStartBattleButton : MonoBehaviour
{
    #region Private Members
    private Button _button;
    #endregion Private Members



    #region Unity Methods
    private void Start()
    {
        _button = GetComponent<Button>();
    }

    private void Update()
    {
        // Outside setup the button keeps whatever interactable state it last had.
        if (BattleController.Instance.GameState == GameState.BattleSetup)
        {
            bool isBabySpawned = SpawnManager.Instance.IsBabySpawned();
            bool areZombiesSpawned = BattleController.Instance.NbZombiesSpawned > 0;
            bool areHumansSpawned = BattleController.Instance.NbHumansSpawned > 0;
            _button.interactable = isBabySpawned && areZombiesSpawned && areHumansSpawned;
            UIBattleSetupManager.Instance.UpdateObjectives(isBabySpawned, areZombiesSpawned, areHumansSpawned);
        }
    }
    #endregion Unity Methods



    #region Event Handlers
    public void OnClick()
    {
        BattleController.Instance.ReadyForBattle();
    }
    #endregion Event Handlers
}
