using UnityEngine;
using UnityEngine.Events;

public class FlyCamera : MonoBehaviour
{
    private float m_TurnSmoothing = 8f;
    private float m_TiltMax = 60f;
    private float m_TiltMin = 30f;
    private bool m_LockCursor = false;
    private bool m_VerticalAutoReturn = false;


    // Screen side parameters
    private int _screenSideZoneSize = 1;
    private float _screenSideStrafeSpeed = 1f;

    // Movement parameters
    private float _strafeSmoothing = 6;
    private float _strafeSpeed = 10f;
    private float _strafeSpeedMin = 5f;
    private float _strafeSpeedMax = 200f;
    private float _underneathTerrainCollisionDistance = 1f;
    private float _zoomMaxAltitudeOffset = 150f;
    private float _strafeAltitudeCoeff = 0.25f;

    // Collision parameters
    private float _raycastHeight = 1000f;
    private float _hideUIGroundDistance = 10f;

    private float _cameraBorderOffsetXZ = 100f;

    private float m_LookAngle;              // The rig's y axis rotation.
    private float m_TiltAngle;              // The pivot's x axis rotation.
    private const float k_LookDistance = 100f; // How far in front of the pivot the character's look target is.

    private Vector3 _targetPosition;
    private Quaternion _targetRotation;

    private float _groundDistance;

    private bool _wasInit;

    private float _groundY;

    private bool _cameraToolsEnabled;
    private bool _lockTranslation;
    private bool _lockRotation;
    private bool _lockTopDown;

    /// <summary>
    /// Call after moving the camera from outside, so the smoothing targets start from the current
    /// transform.
    /// </summary>
    public void InitCamera()
    {
        _targetPosition = transform.position;
        m_TiltAngle = transform.rotation.eulerAngles.x;
        m_LookAngle = transform.rotation.eulerAngles.y;
        _wasInit = true;
    }

    public void ForceCameraPosition(Vector3 position, float zOffset)
    {
        // Keeps the current target height, then backs off along the full forward vector, so a
        // downward-tilted camera also rises.
        _targetPosition = new Vector3(position.x, _targetPosition.y, position.z) - transform.forward * zOffset;
    }

    /// <summary>
    /// Snaps both targets to the current transform so pending smoothing stops where the camera is.
    /// </summary>
    public void ClearCameraInertia()
    {
        _targetPosition = transform.position;
        _targetRotation = transform.rotation;
        m_TiltAngle = transform.rotation.eulerAngles.x;
        m_LookAngle = transform.rotation.eulerAngles.y;
    }

    void Start()
    {
        InitCamera();
    }

    // Update is called once per frame
    protected void Update()
    {
        // Requires BattleController.Instance to exist; nothing moves until InitCamera has run.
        if (!BattleController.Instance.GamePaused && _wasInit)
        {
            HandleRotationMovement();
            HandleStrafeAndZoomMovement();
        }
    }

    private void ManageCameraTools()
    {
        if (Input.GetKeyDown(KeyCode.RightShift))
        {
            _cameraToolsEnabled = !_cameraToolsEnabled;
            if (!_cameraToolsEnabled)
            {
                _lockRotation = false;
                _lockTranslation = false;
            }
        }
        if (_cameraToolsEnabled)
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                _lockRotation = !_lockRotation;
            }
            if (Input.GetKeyDown(KeyCode.T))
            {
                _lockTranslation = !_lockTranslation;
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                _lockTopDown = !_lockTopDown;
            }
        }
    }

    private void HandleRotationMovement()
    {
        // Read the user input
        float x = 0f;
        float y = 0f;

        //Rotate during battle, or during setup while the rotate camera action is held.
        if (BattleController.Instance.GameState == GameState.Battle || BattleController.Instance.GameState == GameState.BattleSetup && InputManager.Instance.RTSCameraInputActionSet.RotateCamera.IsPressed)
        {
            x += InputManager.Instance.RTSCameraInputActionSet.Rotate.X;
            y += InputManager.Instance.RTSCameraInputActionSet.Rotate.Y;
        }


        m_LookAngle += x * SettingsManager.Instance.RTSCameraTurnSpeed;

        //We don't use camera tilt if it automatically returns. The camera will tilt Toward the mouse.
        if (m_VerticalAutoReturn)
        {
            // Tilt is set, not accumulated: y = 1 gives -30 and y = -1 gives 60.
            m_TiltAngle = y > 0 ? Mathf.Lerp(0, -m_TiltMin, y) : Mathf.Lerp(0, m_TiltMax, -y);
        }
        else
        {
            m_TiltAngle -= y * SettingsManager.Instance.RTSCameraTurnSpeed;
            // Keeps tilt within [-30, 60] degrees.
            m_TiltAngle = Mathf.Clamp(m_TiltAngle, -m_TiltMin, m_TiltMax);
        }

        // Set the target orientation for the camera to reach using spherical interpolation.
        _targetRotation = Quaternion.Euler(m_TiltAngle, m_LookAngle, 0f);

        //Lock top down mode
        if (_lockTopDown)
        {
            // Top-down overrides the rotation lock and smoothing and snaps straight down.
            transform.rotation = Quaternion.LookRotation(-Vector3.up);
        }
        else
        {
            if (_lockRotation)
            {
                transform.rotation = transform.rotation;
            }
            else
            {
                // smooth rotation towards the target
                if (m_TurnSmoothing > 0)
                {
                    // Unscaled time keeps turning independent of Time.timeScale; the 8 * dt factor
                    // makes smoothing frame-rate dependent.
                    transform.rotation = Quaternion.Slerp(transform.rotation, _targetRotation, m_TurnSmoothing * Time.unscaledDeltaTime);
                }
                else
                {
                    transform.rotation = _targetRotation;
                }
            }
        }
    }

    private void HandleStrafeAndZoomMovement()
    {
        float strafeForward = InputManager.Instance.RTSCameraInputActionSet.Translate.Y;
        float strafeRight = InputManager.Instance.RTSCameraInputActionSet.Translate.X;
        float zoomDelta = InputManager.Instance.RTSCameraInputActionSet.ZoomAxis;

        //Get the strafe in world space
        Vector3 translate = transform.right * strafeRight * Time.unscaledDeltaTime + transform.forward * strafeForward * Time.unscaledDeltaTime;
        Vector3 finalTranslate = Vector3.zero;
        if (BattleController.Instance.GameState == GameState.BattleSetup)
        {
            // In setup, forward input stays horizontal; the projection is not renormalised, so a
            // steeper tilt strafes slower.
            finalTranslate = Vector3.ProjectOnPlane(translate, Vector3.up);
        }
        else
        {
            finalTranslate = translate;
        }

        //Add the zoom movement
        finalTranslate += -Vector3.up * zoomDelta * SettingsManager.Instance.RTSCameraZoomSpeed * Time.unscaledDeltaTime;

        //Adjust strafe speed depending on the distance to the ground. Use the target position which is more instantaneous than camera position.
        _groundDistance = _targetPosition.y;

        //On speed powers
        float speedFactor = 1f;
        // RawValue 1 gives 4x speed; any other nonzero value gives 0.25x. The factor also scales
        // both clamp bounds.
        if (InputManager.Instance.RTSCameraInputActionSet.CameraSpeedControl.RawValue != 0f)
            speedFactor *= InputManager.Instance.RTSCameraInputActionSet.CameraSpeedControl.RawValue == 1f ? 4f : 0.25f;

        // Speed grows with target height: y = 40 gives 10 * 40 * 0.25 = 100; y = 100 gives 250,
        // clamped to 200.
        finalTranslate *= Mathf.Clamp(_strafeSpeed * speedFactor * _groundDistance * _strafeAltitudeCoeff, _strafeSpeedMin * speedFactor, _strafeSpeedMax * speedFactor);

        //Set the target position with the previously calculate strafe
        _targetPosition += finalTranslate;

        // Clamp the target position to the playable space
        _targetPosition.x = Mathf.Clamp(_targetPosition.x, -_cameraBorderOffsetXZ, CellHelpers.WorldCellAmountX + _cameraBorderOffsetXZ);
        _targetPosition.z = Mathf.Clamp(_targetPosition.z, -_cameraBorderOffsetXZ, CellHelpers.WorldCellAmountZ + _cameraBorderOffsetXZ);

        if (!_cameraToolsEnabled)
        {
            // Clamp the target position to Underneath Terrain Height and Max Altitude Offset
            _targetPosition.y = Mathf.Clamp(_targetPosition.y, _groundY + _underneathTerrainCollisionDistance, _groundY + _zoomMaxAltitudeOffset);
        }
        else
        {
            // Bypass clamp with I and U in free camera mode
            float upDown = (Input.GetKey(KeyCode.I) ? 1 : 0) + (Input.GetKey(KeyCode.U) ? -1 : 0);
            Vector3 upDownCamera = transform.up * upDown * Time.unscaledDeltaTime;
            upDownCamera *= Mathf.Clamp(_strafeSpeed * speedFactor * _groundDistance * _strafeAltitudeCoeff, _strafeSpeedMin * speedFactor, _strafeSpeedMax * speedFactor);
            _targetPosition += upDownCamera;
        }

        if (_lockTranslation)
        {
            transform.position = transform.position;
        }
        else
        {
            // Lerp the camera position toward the target position
            transform.position = Vector3.Lerp(transform.position, _targetPosition, _strafeSmoothing * Time.unscaledDeltaTime);
        }
    }
}
