/*
 * Copies the anti-aliasing mode chosen in SettingsManager onto this object's PostProcessLayer, at
 * Start and again on each SetPostProcessSettings call.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingCameraController : MonoBehaviour
{
    private PostProcessLayer _postProcessLayer;

    // Start is called before the first frame update
    void Start()
    {
        InitSettings();
    }

    public void SetPostProcessSettings()
    {
        InitSettings();
    }

    private void InitSettings()
    {
        _postProcessLayer = GetComponent<PostProcessLayer>();
        _postProcessLayer.antialiasingMode = SettingsManager.Instance.CurrentAntiAliasing;
    }
}
