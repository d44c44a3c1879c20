/*
 * A scene-wide lookup that turns a BarricadeType into the prefab GameObject held by
 * BarricadePrefabSettings.Instance. Awake publishes the component through the static Instance and
 * OnDestroy clears it, so callers reach it as BarricadePrefabManager.Instance only while it lives.
 */
using UnityEngine;

public class BarricadePrefabManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static BarricadePrefabManager Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public GameObject GetBarricadePrefab(BarricadeType barricadeType)
    {
        // Stays null for any BarricadeType value without a case below, so callers get null back
        // and must check for it.
        GameObject barricadePrefab = null;

        // Each matched case reads BarricadePrefabSettings.Instance at call time, so that instance
        // has to be assigned before the first lookup.
        switch (barricadeType)
        {
            case BarricadeType.Low_Pallet:
                barricadePrefab = BarricadePrefabSettings.Instance._Low_Pallet_Stack;
                break;
            case BarricadeType.Low_Crate:
                barricadePrefab = BarricadePrefabSettings.Instance._Low_Crate;
                break;
            case BarricadeType.Low_Hesco:
                barricadePrefab = BarricadePrefabSettings.Instance._Low_Hesco_Barrier;
                break;
            case BarricadeType.High_Pallet:
                barricadePrefab = BarricadePrefabSettings.Instance._High_Pallet_Stack;
                break;
            case BarricadeType.High_Crate:
                barricadePrefab = BarricadePrefabSettings.Instance._High_Crate;
                break;
            case BarricadeType.High_Hesco:
                barricadePrefab = BarricadePrefabSettings.Instance._High_Hesco_Barrier;
                break;
        }

        return barricadePrefab;
    }
}
