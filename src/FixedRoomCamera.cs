/*
 * Records the camera's world position, rotation and lens settings once, then writes them back
 * every LateUpdate, so any later change to the transform or, optionally, the projection is undone
 * each frame.
 */
using UnityEngine;

/// <summary>
/// Keeps the room camera completely fixed and overrides inspector/baked
/// transform changes at runtime. Player movement therefore cannot move the
/// camera, while rotation remains fixed at the captured room angle.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class FixedRoomCamera : MonoBehaviour
{
    /// <summary>
    /// When false, only position and rotation are re-applied and the projection values stay free to
    /// change.
    /// </summary>
    [Tooltip("Also preserve the projection mode and lens values captured when play starts.")]
    [SerializeField]
    private bool _lockProjection = true;

    private Camera _camera;
    private Vector3 _fixedPosition;
    private Quaternion _fixedRotation;
    private bool _fixedOrthographic;
    private float _fixedFieldOfView;
    private float _fixedOrthographicSize;
    /// <summary>
    /// Keeps LateUpdate from writing anything before a capture. Once it is true, re-enabling the
    /// component never captures again.
    /// </summary>
    private bool _hasCapturedState;

    private void Awake()
    {
        CaptureInitialState();
    }

    private void OnEnable()
    {
        if (!_hasCapturedState)
        {
            CaptureInitialState();
        }
    }

    private void LateUpdate()
    {
        if (!_hasCapturedState)
        {
            return;
        }

        // This runs in LateUpdate, so moves made earlier in the frame by Update code are
        // overwritten before the frame is rendered.
        transform.SetPositionAndRotation(_fixedPosition, _fixedRotation);

        if (!_lockProjection || _camera == null)
        {
            return;
        }

        _camera.orthographic = _fixedOrthographic;
        _camera.fieldOfView = _fixedFieldOfView;
        _camera.orthographicSize = _fixedOrthographicSize;
    }

    private void CaptureInitialState()
    {
        _camera = GetComponent<Camera>();
        _fixedPosition = transform.position;
        _fixedRotation = transform.rotation;

        if (_camera != null)
        {
            _fixedOrthographic = _camera.orthographic;
            _fixedFieldOfView = _camera.fieldOfView;
            _fixedOrthographicSize = _camera.orthographicSize;
        }

        _hasCapturedState = true;
    }
}
