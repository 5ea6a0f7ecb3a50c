using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Basic screen-direction movement for a single-stick layout.
/// A and D always move the player on the screen's horizontal axis, and W
/// always moves it on the screen's depth axis, regardless of where the fixed
/// camera is positioned in the world. The camera itself never owns or rotates
/// with the character.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(CharacterController))]
public sealed class PlayerMovement : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField]
    [Min(0f)]
    private float _moveSpeed = 3f;

    [SerializeField]
    private bool _rotateTowardsMovement = true;

    [SerializeField]
    [Min(0f)]
    private float _rotationSpeed = 720f;

    [Header("Screen Direction")]
    [Tooltip("The fixed gameplay camera. If empty, the Main Camera is used.")]
    [SerializeField]
    private Transform _movementCamera;

    [SerializeField]
    [Min(0f)]
    private float _gravity = 20f;
    private CharacterController _characterController;
    private float _verticalVelocity;

    private void Awake()
    {
        _characterController = GetComponent<CharacterController>();

        // Only resolved once. Without a Main Camera at this point, movement uses the world X and Z
        // axes.
        if (_movementCamera == null && Camera.main != null)
        {
            _movementCamera = Camera.main.transform;
        }
    }

    private void Update()
    {
        Vector2 input = ReadMovementInput();
        Vector3 movement = GetScreenRelativeDirection(input);

        // The threshold avoids LookRotation with a zero vector when there is no input.
        if (_rotateTowardsMovement && movement.sqrMagnitude > 0.0001f)
        {
            Quaternion targetRotation =
                Quaternion.LookRotation(movement, Vector3.up);

            // The rotation speed is in degrees per second. 720 gives 12 degrees per frame at 60
            // fps.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                targetRotation,
                _rotationSpeed * Time.deltaTime
            );
        }

        // Holding a small downward speed while grounded keeps the controller pressed onto the
        // floor so isGrounded stays true. Without the reset, speed would keep building, to -20
        // after one second.
        if (_characterController.isGrounded
            && _verticalVelocity < 0f)
        {
            _verticalVelocity = -2f;
        }

        // At 60 fps the grounded value becomes about -2.33 before the move is applied.
        _verticalVelocity -= _gravity * Time.deltaTime;

        Vector3 velocity = movement * _moveSpeed;
        velocity.y = _verticalVelocity;

        _characterController.Move(velocity * Time.deltaTime);
    }

    private static Vector2 ReadMovementInput()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return Vector2.zero;
        }

        float horizontal = 0f;
        float screenDepth = 0f;

        if (keyboard.aKey.isPressed)
        {
            horizontal -= 1f;
        }

        if (keyboard.dKey.isPressed)
        {
            horizontal += 1f;
        }

        if (keyboard.sKey.isPressed)
        {
            screenDepth -= 1f;
        }

        // W always means "up the screen", even if that axis is farther from
        // the camera than the starting character position.
        if (keyboard.wKey.isPressed)
        {
            screenDepth += 1f;
        }

        Vector2 input = new Vector2(horizontal, screenDepth);
        // A diagonal of (1,1) has magnitude 1.41, so clamping to (0.71,0.71) keeps diagonal
        // movement from being faster.
        return Vector2.ClampMagnitude(input, 1f);
    }

    private Vector3 GetScreenRelativeDirection(Vector2 input)
    {
        if (input.sqrMagnitude <= 0.0001f)
        {
            return Vector3.zero;
        }

        Vector3 horizontal = _movementCamera != null
            ? Vector3.ProjectOnPlane(_movementCamera.right, Vector3.up)
            : Vector3.right;

        // A camera rolled so that its right axis points vertically projects to zero. World X is
        // used instead.
        if (horizontal.sqrMagnitude <= 0.0001f)
        {
            horizontal = Vector3.right;
        }

        horizontal.Normalize();

        // A tilted camera's up axis projects onto the floor as the direction away from the camera
        // along the screen.
        Vector3 screenDepth = _movementCamera != null
            ? Vector3.ProjectOnPlane(_movementCamera.up, Vector3.up)
            : Vector3.forward;

        // Top-down cameras commonly have up == forward, but roll/isometric
        // variants may place the projected screen axis elsewhere. A screen
        // look direction remains the fallback, not the reverse.
        if (screenDepth.sqrMagnitude <= 0.0001f
            && _movementCamera != null)
        {
            screenDepth = Vector3.ProjectOnPlane(
                _movementCamera.forward,
                Vector3.up
            );
        }

        if (screenDepth.sqrMagnitude <= 0.0001f)
        {
            screenDepth = Vector3.forward;
        }

        screenDepth.Normalize();

        Vector3 movement =
            horizontal * input.x + screenDepth * input.y;

        // The two axes are not always perpendicular after projection, so their sum can exceed
        // length 1.
        return movement.sqrMagnitude > 1f
            ? movement.normalized
            : movement;
    }

    private void OnValidate()
    {
        _moveSpeed = Mathf.Max(0f, _moveSpeed);
        _rotationSpeed = Mathf.Max(0f, _rotationSpeed);
        _gravity = Mathf.Max(0f, _gravity);
    }
}
