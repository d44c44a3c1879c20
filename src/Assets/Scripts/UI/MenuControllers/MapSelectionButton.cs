/*
 * Sets up one map button from its MapIndex each time it is enabled. The label comes from
 * CampaignManager; in a campaign the button is disabled when the index is past the current
 * progression. It is shown selected when a battle runs on that map. Clicking loads the map unless
 * it is the one already in battle.
 */
using UnityEngine;

public class MapSelectionButton : MonoBehaviour
{
    #region Public Members
    public int MapIndex;
    #endregion Public Members



    #region Unity Methods
    private void OnEnable()
    {
        var button = GetComponent<SelectableButton>();

        button.ButtonText.text = CampaignManager.Instance.GetMapDisplayName(MapIndex);

        if (CampaignManager.Instance.IsCampaign)
        {
            // With progression 2, indices up to 2 stay enabled and 3 and above are disabled;
            // nothing here enables a disabled button again.
            if (MapIndex > CampaignManager.Instance.GetCurrentCampaignProgression())
            {
                button.DisableButton();
            }
        }

        // A non-null BattleController is taken to mean a battle is running, and only then is the
        // current map highlighted.
        if (BattleController.Instance != null)
        {
            if (MapIndex == CampaignManager.Instance.GetCurrentMapIndex() &&
                    button != null)
            {
                button.Select();
            }
        }
    }
    #endregion Unity Methods



    #region Event Handlers
    public void OnClick()
    {
        // Outside a battle any map loads; during a battle, clicking the current map does nothing.
        if (BattleController.Instance == null || 
           (BattleController.Instance != null && MapIndex != CampaignManager.Instance.GetCurrentMapIndex())) 
        {
            CampaignManager.Instance.LoadMap(MapIndex);
        }
    }
    #endregion Event Handlers
}
