/*
 * Places the main camera for setup: at a fixed distance in front of the baby if one exists,
 * otherwise at a marker, then resyncs the fly camera so it stays put. The camera references are
 * cached in Start, so InitCameraPosition needs Start to have run.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    [HideInInspector]
    public static CameraManager Instance;

    public Transform CameraStartPosition;

    private Camera _camera;
    private FlyCamera _flyCamera;

    private float _startBabyXZDistance = 50f;
    #region MonoBehaviour Implementation
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        _camera = Camera.main;
        _flyCamera = _camera.GetComponent<FlyCamera>();
        InitCameraPosition();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    #endregion MonoBehaviour Implementation

    #region Init Camera
    public void InitCameraPosition()
    {
        BabyController babyController = FindObjectOfType<BabyController>();
        if (babyController != null)
        {
            // Example: a baby at (200, 0, 300) and a flattened forward of (0, 0, 1) put the camera
            // at (200, y, 250), with y taken from the marker.
            Vector3 forwardFlat = Vector3.ProjectOnPlane(CameraStartPosition.forward, Vector3.up).normalized;
            Vector3 startPositionWithoutHeight = babyController.transform.position - forwardFlat * _startBabyXZDistance;
            startPositionWithoutHeight.y = CameraStartPosition.position.y;
            _camera.transform.position = startPositionWithoutHeight;
            _camera.transform.rotation = CameraStartPosition.rotation;
            _flyCamera.InitCamera();
        }
        else
        {
            _camera.transform.position = CameraStartPosition.position;
            _camera.transform.rotation = CameraStartPosition.rotation;
            _flyCamera.InitCamera();
        }
    }
    #endregion Init Camera
}
