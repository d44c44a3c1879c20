/*
 * Holds one prefab per barricade kind behind a static Instance that Awake sets and OnDestroy
 * clears. Scenes fills each field by reflection, using its name.
 */
using UnityEngine;

public class BarricadePrefabSettings : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static BarricadePrefabSettings Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public GameObject _Low_Pallet_Stack;
    public GameObject _Low_Crate;
    public GameObject _Low_Hesco_Barrier;
    public GameObject _High_Pallet_Stack;
    public GameObject _High_Crate;
    public GameObject _High_Hesco_Barrier;
}
