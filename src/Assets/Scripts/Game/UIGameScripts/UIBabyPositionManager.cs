/*
 * Shows and hides a single scene marker, BabyMarker, through the static Instance; ShowBabyUI moves
 * it to the given world position before activating it, and hiding leaves the last position in
 * place.
 */
using UnityEngine;

public class UIBabyPositionManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static UIBabyPositionManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public GameObject BabyMarker;



    #region Public Methods
    public void ShowBabyUI(Vector3 babyPosition)
    {
        BabyMarker.transform.position = babyPosition;
        BabyMarker.SetActive(true);
    }

    public void HideBabyUI()
    {
        BabyMarker.SetActive(false);
    }
    #endregion Public Methods
}
