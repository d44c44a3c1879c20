/*
 * Keeps one tab in Tabs open: each time the group is enabled it hides every tab and reopens the
 * first, and SelectTab switches to the requested tab.
 */
using UnityEngine;

public class UITabGroup : MonoBehaviour
{
    #region Public Members
    public UITab[] Tabs;
    #endregion Public Members



    #region Unity Methods
    private void OnEnable()
    {
        Init();
    }
    #endregion Unity Methods



    #region Public Methods
    public void SelectTab(UITab uiTabToSelect)
    {
        DeselectAllTabs();
        uiTabToSelect.SelectFromGroup();
    }
    #endregion Public Methods



    #region Private Methods
    private void Init()
    {
        DeselectAllTabs();
        // Tabs needs at least one entry assigned.
        Tabs[0].SelectFromGroup();
    }

    private void DeselectAllTabs()
    {
        for (int i = 0; i < Tabs.Length; i++)
        {
            Tabs[i].Deselect();
        }
    }
    #endregion Private Methods
}
