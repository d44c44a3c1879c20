/*
 * Foldable map selector: the panel is hidden at start, and TogglePanel flips it, turning the
 * unfold icon 180 degrees around Z while open and back to 0 when closed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIMapSelector : MonoBehaviour
{
    #region Public Members
    public GameObject MapSelectorPanel;
    public RectTransform UnfoldIcon;
    #endregion Public Members



    #region Unity Methods
    private void Start()
    {
        MapSelectorPanel.SetActive(false);
    }
    #endregion Unity Methods



    #region Public Methods
    public void TogglePanel()
    {
        MapSelectorPanel.SetActive(!MapSelectorPanel.activeSelf);
        // Reads activeSelf after the toggle, so the rotation follows the new state.
        UnfoldIcon.localRotation = Quaternion.Euler(0, 0, MapSelectorPanel.activeSelf ? 180 : 0);
    }
    #endregion Public Methods
}
