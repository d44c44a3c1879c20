/*
 * Maps a BulletType to its prefab from BulletPrefabSettings.Instance, reached through a static
 * Instance that is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;

public class BulletManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static BulletManager Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public GameObject GetBulletPrefab(BulletType bulletType)
    {
        // Any BulletType other than Bullet_9mm and Rocket leaves this null.
        GameObject b = null;

        switch (bulletType)
        {
            case BulletType.Bullet_9mm:
                b = BulletPrefabSettings.Instance._9mm_Prefab;
                break;
            case BulletType.Rocket:
                b = BulletPrefabSettings.Instance._Rocket_Prefab;
                break;
        }

        return b;
    }
}
