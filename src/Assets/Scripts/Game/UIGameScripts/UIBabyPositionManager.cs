using UnityEngine;

public class UIBabyPositionManager : MonoBehaviour
{
    #region Public Members
    [HideInInspector]
    public static UIBabyPositionManager Instance;

    public GameObject BabyMarker;
    #endregion Public Members



    #region Unity Methods
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion Unity Methods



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
