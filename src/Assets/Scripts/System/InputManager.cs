/*
 * Builds the RTS camera action set once at Awake and keeps it across scene loads, exposed as
 * RTSCameraInputActionSet for other scripts to poll. Those scripts should read it from Start
 * onward, since Awake order between objects is not fixed.
 */
using InControl;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static InputManager Instance;


    private void Awake()
    {
        Instance = this;

        DontDestroyOnLoad(gameObject);

        InitActionSet();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    [HideInInspector]
    public RTSCameraInputActionSet RTSCameraInputActionSet;

    private void InitActionSet()
    {
        RTSCameraInputActionSet = new RTSCameraInputActionSet();

        // Each action receives exactly one default binding, either a mouse axis direction or a
        // single key.
        RTSCameraInputActionSet.RotateLeft.AddDefaultBinding(Mouse.NegativeX);
        RTSCameraInputActionSet.RotateRight.AddDefaultBinding(Mouse.PositiveX);
        RTSCameraInputActionSet.RotateUp.AddDefaultBinding(Mouse.PositiveY);
        RTSCameraInputActionSet.RotateDown.AddDefaultBinding(Mouse.NegativeY);

        RTSCameraInputActionSet.TranslateLeft.AddDefaultBinding(Key.A);
        RTSCameraInputActionSet.TranslateRight.AddDefaultBinding(Key.D);
        RTSCameraInputActionSet.TranslateForward.AddDefaultBinding(Key.W);
        RTSCameraInputActionSet.TranslateBackward.AddDefaultBinding(Key.S);

        RTSCameraInputActionSet.RotateCamera.AddDefaultBinding(Key.LeftAlt);
        RTSCameraInputActionSet.Pause.AddDefaultBinding(Key.Escape);

        RTSCameraInputActionSet.RotateBrushLeft.AddDefaultBinding(Key.Q);
        RTSCameraInputActionSet.RotateBrushRight.AddDefaultBinding(Key.E);

        RTSCameraInputActionSet.CameraSpeedSlow.AddDefaultBinding(Key.LeftControl);
        RTSCameraInputActionSet.CameraSpeedFast.AddDefaultBinding(Key.LeftShift);

        RTSCameraInputActionSet.Zoom.AddDefaultBinding(Key.Z);
        RTSCameraInputActionSet.Dezoom.AddDefaultBinding(Key.X);
    }
}
