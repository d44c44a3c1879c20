/*
 * Keeps a smoothed frame-rate reading in FramesPerSecond, updated every frame from unscaled frame
 * time.
 */
using UnityEngine;
using Unity.Mathematics;

public class FPSManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static FPSManager Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    private float deltaTime = 0.0f;

    [HideInInspector]
    public int FramesPerSecond;
    
    private void Update()
    {
        // Moves 10% toward the latest frame time. For example, 0.02 followed by a 0.01 frame gives
        // 0.019, so FramesPerSecond = ceil(52.6) = 53.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        FramesPerSecond = (int)math.ceil(1.0f / deltaTime);
    }

}
