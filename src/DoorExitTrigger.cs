/*
 * Decides when the player passing through a door should call the game flow controller's
 * OnPlayerEnteredDoor. In the default mode, the trigger's enter event calls it at once for any
 * collider under a PlayerMovement. In full-exit mode, the enter event only caches the player's
 * CharacterController. Update then tracks where the controller bounds' trailing edge sits against
 * the exit plane, but only while the flow is in DoorCountdown. It calls once, when that edge
 * crosses outward and the bounds fit inside the plane's width. Tracking state is cleared on
 * enable, on disable, when the controller changes and when the flow leaves the countdown.
 */
using UnityEngine;

// This component lives on a non-rendering door-exit trigger.
//
// The optional full-exit mode is still trigger-based, but it does not require
// the centre point to cross a plane. The CharacterController's trailing edge
// must move out past the doorway plane, and the entire controller collider must
// be inside the white plane's width before the scene transition is allowed.
[DisallowMultipleComponent]
[RequireComponent(typeof(Collider))]
public sealed class DoorExitTrigger : MonoBehaviour
{
    [SerializeField] private GameFlowController _gameFlowController;

    [Header("Full doorway exit")]
    [SerializeField] private bool _waitUntilPlayerFullyOutside;
    [SerializeField] private Transform _exitPlane;
    /// <summary>
    /// Only its axis matters. InitializeExitDirection converts it to world space and flips its sign
    /// so it points from the player's starting side through the plane.
    /// </summary>
    [SerializeField] private Vector3 _exitDirectionLocal = Vector3.back;
    /// <summary>
    /// The distance past the plane that the trailing edge must reach. GetTrailingEdgeDistance uses
    /// at least 0.25, even when this value is smaller.
    /// </summary>
    [SerializeField, Min(0.0f)] private float _fullExitMargin = 0.25f;

    private CharacterController _playerController;
    private Vector3 _exitDirectionWorld;
    /// <summary>
    /// This holds last frame's signed distance. It is meaningful only while _hasPreviousDistance is
    /// set.
    /// </summary>
    private float _previousTrailingEdgeDistance;
    private bool _hasPreviousDistance;
    private bool _exitDirectionInitialized;
    /// <summary>
    /// Latches after one call, so the countdown state is not re-triggered every frame. It clears
    /// once the flow leaves DoorCountdown.
    /// </summary>
    private bool _transitionRequested;
    private bool _loggedMissingSetup;

    private void OnEnable()
    {
        ResetExitTracking();
        TryFindPlayer();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_gameFlowController == null)
        {
            return;
        }

        // Collider may be on a child (body / rig), so walk up to find Player.
        PlayerMovement movement = other.GetComponentInParent<PlayerMovement>();
        if (movement == null)
        {
            return;
        }

        if (_waitUntilPlayerFullyOutside)
        {
            // In full-exit mode, entering the trigger only records the player. The actual decision
            // is made in Update.
            CachePlayer(movement);
            return;
        }

        _gameFlowController.OnPlayerEnteredDoor();
    }

    private void Update()
    {
        if (!_waitUntilPlayerFullyOutside)
        {
            return;
        }

        if (_gameFlowController == null || _gameFlowController.State != RoomFlowState.DoorCountdown)
        {
            // Leaving the countdown drops the distance history, so a later countdown must see a
            // fresh crossing.
            _hasPreviousDistance = false;
            _transitionRequested = false;
            return;
        }

        if (_transitionRequested)
        {
            return;
        }

        if (_playerController == null)
        {
            TryFindPlayer();
        }

        if (_playerController == null || _exitPlane == null)
        {
            if (!_loggedMissingSetup)
            {
                Debug.LogError("WHITE DOOR: Full-exit mode needs a Player CharacterController and an assigned DoorVisual exit plane. No transition will be triggered.", this);
                _loggedMissingSetup = true;
            }

            return;
        }

        // The direction is initialised lazily, here inside the countdown. That way the player's
        // position at this moment decides which side counts as inside.
        if (!_exitDirectionInitialized)
        {
            InitializeExitDirection();
        }

        if (!_exitDirectionInitialized)
        {
            return;
        }

        float trailingEdgeDistance = GetTrailingEdgeDistance(_playerController);
        // The first sample only seeds the history, so a player already past the plane on this
        // frame does not trigger.
        if (!_hasPreviousDistance)
        {
            _previousTrailingEdgeDistance = trailingEdgeDistance;
            _hasPreviousDistance = true;
            return;
        }

        // The edge must go from negative to non-negative and be moving outward. Standing still
        // past the plane, or coming back in, never counts.
        bool crossedOutPastPlane =
            _previousTrailingEdgeDistance < 0.0f &&
            trailingEdgeDistance >= 0.0f &&
            trailingEdgeDistance > _previousTrailingEdgeDistance;

        _previousTrailingEdgeDistance = trailingEdgeDistance;

        if (!crossedOutPastPlane || !IsEntireControllerInsideDoorWidth(_playerController))
        {
            return;
        }

        _transitionRequested = true;
        _gameFlowController.OnPlayerEnteredDoor();
    }

    private void TryFindPlayer()
    {
        PlayerMovement movement = Object.FindFirstObjectByType<PlayerMovement>();
        if (movement != null)
        {
            CachePlayer(movement);
        }
    }

    private void CachePlayer(PlayerMovement movement)
    {
        CharacterController controller = movement.GetComponent<CharacterController>();
        if (controller == null)
        {
            controller = movement.GetComponentInParent<CharacterController>();
        }

        if (controller == null)
        {
            return;
        }

        // Switching to a different controller invalidates the direction and the distance history,
        // because both depend on that controller's position.
        if (_playerController != controller)
        {
            _playerController = controller;
            _exitDirectionInitialized = false;
            _hasPreviousDistance = false;
        }
    }

    private void InitializeExitDirection()
    {
        Vector3 exitDirection = _exitPlane.TransformDirection(_exitDirectionLocal);
        if (exitDirection.sqrMagnitude < 0.0001f)
        {
            Debug.LogError("WHITE DOOR: Exit direction is zero. No transition will be triggered.", this);
            return;
        }

        exitDirection.Normalize();

        // If the exit direction points away from the plane as seen from the player, it is negated.
        // This makes positive distances mean "past the plane on the far side".
        Vector3 startingSide = _exitPlane.position - _playerController.bounds.center;
        if (Vector3.Dot(exitDirection, startingSide) < 0.0f)
        {
            exitDirection = -exitDirection;
        }

        _exitDirectionWorld = exitDirection;
        _exitDirectionInitialized = true;
        _hasPreviousDistance = false;
    }

    private float GetTrailingEdgeDistance(CharacterController controller)
    {
        Bounds controllerBounds = controller.bounds;
        Vector3 absDirection = new Vector3(
            Mathf.Abs(_exitDirectionWorld.x),
            Mathf.Abs(_exitDirectionWorld.y),
            Mathf.Abs(_exitDirectionWorld.z));
        // This projects the axis-aligned box's half-size onto the exit axis. For example, extents
        // (0.5, 1, 0.5) with direction (0, 0, 1) give 0.5.
        float halfDepthAlongExit = Vector3.Dot(controllerBounds.extents, absDirection);

        // This is the centre's distance along the exit direction, minus the half depth, minus the
        // margin. For example, a centre 1.0 past the plane, with half depth 0.5 and margin 0.25,
        // gives 0.25, so the edge is out.
        return Vector3.Dot(controllerBounds.center - _exitPlane.position, _exitDirectionWorld) -
            halfDepthAlongExit -
            Mathf.Max(0.25f, _fullExitMargin);
    }

    private bool IsEntireControllerInsideDoorWidth(CharacterController controller)
    {
        Bounds controllerBounds = controller.bounds;
        Vector3 sideDirection = _exitPlane.right.normalized;
        Vector3 absSideDirection = new Vector3(
            Mathf.Abs(sideDirection.x),
            Mathf.Abs(sideDirection.y),
            Mathf.Abs(sideDirection.z));
        float halfWidthAlongSide = Vector3.Dot(controllerBounds.extents, absSideDirection);
        float distanceFromCenterline = Mathf.Abs(Vector3.Dot(
            controllerBounds.center - _exitPlane.position,
            sideDirection));
        // The doorway width is taken from the plane's world X scale. For example, a scale of 2
        // gives a half width of 1. A centre 0.3 off the centreline with half width 0.5 reaches
        // 0.8, which fits.
        float doorwayHalfWidth = _exitPlane.lossyScale.x * 0.5f;

        return distanceFromCenterline + halfWidthAlongSide <= doorwayHalfWidth;
    }

    private void ResetExitTracking()
    {
        _playerController = null;
        _exitDirectionWorld = Vector3.zero;
        _previousTrailingEdgeDistance = 0.0f;
        _hasPreviousDistance = false;
        _exitDirectionInitialized = false;
        _transitionRequested = false;
        // Clearing this flag lets the setup error be logged again after the component is
        // re-enabled.
        _loggedMissingSetup = false;
    }

    private void OnDisable()
    {
        ResetExitTracking();
    }

    private void OnValidate()
    {
        // Keeps the margin non-negative when it is edited in the Inspector.
        _fullExitMargin = Mathf.Max(0.0f, _fullExitMargin);
    }
}
