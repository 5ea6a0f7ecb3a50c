using UnityEngine;

/// <summary>
/// Keeps the Room 6 camera locked to the player root's position.
/// The offset is captured when Play starts, preserving the composed framing.
/// Camera rotation, projection and post-processing remain untouched.
/// </summary>
[DisallowMultipleComponent]
public sealed class Room6CameraFollow : MonoBehaviour
{
    [SerializeField]
    private Transform _target;

    private Vector3 _positionOffset;

    private void Awake()
    {
        // Without a target the component disables itself and never moves the camera.
        if (_target == null)
        {
            Debug.LogError(
                "[WHITE DOOR Room 6] Camera follow has no player target.",
                this
            );
            enabled = false;
            return;
        }

        // The offset is fixed at Awake. Moving the camera afterwards in the Inspector does not
        // change the framing.
        _positionOffset = transform.position - _target.position;
    }

    private void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        // Only the position follows, with no smoothing. Running in LateUpdate uses the player
        // position after movement in Update.
        transform.position = _target.position + _positionOffset;
    }
}
