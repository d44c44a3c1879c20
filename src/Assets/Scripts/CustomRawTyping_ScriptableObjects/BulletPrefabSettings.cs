/*
 * Holds the bullet prefabs behind a static Instance that Awake sets and OnDestroy clears.
 */
using UnityEngine;

public class BulletPrefabSettings : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static BulletPrefabSettings Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public GameObject _9mm_Prefab;
    public GameObject _Rocket_Prefab;
}
