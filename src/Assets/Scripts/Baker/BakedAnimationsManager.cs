/*
 * Exposes its baked animation asset array through a static Instance set in Awake and cleared in
 * OnDestroy.
 */
using UnityEngine;

public class BakedAnimationsManager : MonoBehaviour
{
    public BakedAnimationsAsset[] BakedAnimationsAssets;

    public static BakedAnimationsManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;

    }
}
