/*
 * Declares the InControl actions for RTS camera, brush, speed and zoom controls, and builds them
 * in the constructor. Each pair of button actions is combined into a one- or two-axis action that
 * reads those buttons, so the buttons must be created before the axis that wraps them. The
 * constructor attaches no bindings to any action.
 */
using InControl;

public class RTSCameraInputActionSet : PlayerActionSet
{
    #region RotateActions
    public PlayerAction RotateLeft;
    public PlayerAction RotateRight;
    public PlayerAction RotateUp;
    public PlayerAction RotateDown;
    public PlayerTwoAxisAction Rotate;
    #endregion RotateActions

    #region TranslateActions
    public PlayerAction TranslateLeft;
    public PlayerAction TranslateRight;
    public PlayerAction TranslateForward;
    public PlayerAction TranslateBackward;
    public PlayerTwoAxisAction Translate;
    #endregion TranslateActions

    public PlayerAction Pause;
    public PlayerAction StartEndBattle;
    public PlayerAction RotateCamera;

    #region BrushRotationAction
    public PlayerAction RotateBrushLeft;
    public PlayerAction RotateBrushRight;
    public PlayerOneAxisAction RotateBrush;
    #endregion BrushRotationAction

    #region CameraSpeedAction
    public PlayerAction CameraSpeedSlow;
    public PlayerAction CameraSpeedFast;
    public PlayerOneAxisAction CameraSpeedControl;
    #endregion CameraSpeedAction

    #region ZoomAction
    public PlayerAction Zoom;
    public PlayerAction Dezoom;
    public PlayerOneAxisAction ZoomAxis;
    #endregion ZoomAction

    /// <summary>
    /// Each string given to CreatePlayerAction names the action within this set, so the names are
    /// kept distinct from one another.
    /// </summary>
    public RTSCameraInputActionSet()
    {
        RotateLeft = CreatePlayerAction("RotateLeft");
        RotateRight = CreatePlayerAction("RotateRight");
        RotateUp = CreatePlayerAction("RotateUp");
        RotateDown = CreatePlayerAction("RotateDown");
        // Argument order is negative X, positive X, negative Y, positive Y, so holding only
        // RotateLeft reads (-1, 0) and only RotateUp reads (0, 1).
        Rotate = CreateTwoAxisPlayerAction(RotateLeft, RotateRight, RotateDown, RotateUp);

        TranslateLeft = CreatePlayerAction("TranslateLeft");
        TranslateRight = CreatePlayerAction("TranslateRight");
        TranslateForward = CreatePlayerAction("TranslateForward");
        TranslateBackward = CreatePlayerAction("TranslateBackward");
        // Backward is the negative Y side and Forward the positive, so holding only
        // TranslateForward reads (0, 1).
        Translate = CreateTwoAxisPlayerAction(TranslateLeft, TranslateRight, TranslateBackward, TranslateForward);

        RotateCamera = CreatePlayerAction("RotateCamera");
        Pause = CreatePlayerAction("Pause");

        RotateBrushLeft = CreatePlayerAction("RotateBrushLeft");
        RotateBrushRight = CreatePlayerAction("RotateBrushRight");
        // Left is the negative side, so holding only RotateBrushLeft reads -1 and only
        // RotateBrushRight reads +1.
        RotateBrush = CreateOneAxisPlayerAction(RotateBrushLeft, RotateBrushRight);

        CameraSpeedSlow = CreatePlayerAction("CameraSpeedSlow");
        CameraSpeedFast = CreatePlayerAction("CameraSpeedFast");
        // Slow is the negative side: holding Slow reads -1, Fast reads +1, and neither reads 0.
        CameraSpeedControl = CreateOneAxisPlayerAction(CameraSpeedSlow, CameraSpeedFast);

        Zoom = CreatePlayerAction("Zoom");
        Dezoom = CreatePlayerAction("Dezoom");
        // Dezoom is passed first, so it is the negative side and Zoom reads positive.
        ZoomAxis = CreateOneAxisPlayerAction(Dezoom, Zoom);
    }
}
