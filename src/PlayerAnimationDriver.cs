using UnityEngine;

/// <summary>
/// Feeds the player Animator one value: the horizontal CharacterController
/// speed.
/// Keep Gravity, platform speeds, collision and stick-level decisions outside
/// this script so animation can be replaced independently later.
/// </summary>
[DisallowMultipleComponent]
public sealed class PlayerAnimationDriver : MonoBehaviour
{
    private static readonly int MoveSpeedParameter =
        Animator.StringToHash("MoveSpeed");

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private CharacterController _characterController;

    [SerializeField]
    [Min(0f)]
    private float _dampTime = 0.08f;

    /// <summary>
    /// Lets runtime setup supply references directly instead of relying on the hierarchy search in
    /// Awake.
    /// </summary>
    public void Initialize(
        Animator animator,
        CharacterController characterController)
    {
        _animator = animator;
        _characterController = characterController;

        // Runtime setup may enable a preserved driver component after its
        // Awake validation disabled that same imported component.
        enabled = true;
    }

    private void Awake()
    {
        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>();
        }

        if (_characterController == null)
        {
            _characterController = GetComponentInParent<CharacterController>();
        }

        // Missing references disable the driver, so LateUpdate never runs without both references.
        if (_animator == null || _characterController == null)
        {
            Debug.LogError(
                "WHITE DOOR: PlayerAnimationDriver requires an Animator and a "
                + "parent CharacterController.",
                this
            );
            enabled = false;
        }
    }

    private void LateUpdate()
    {
        if (_animator == null || _characterController == null)
        {
            return;
        }

        // The vertical velocity is removed, so falling or being pushed down does not drive the
        // MoveSpeed value.
        Vector3 horizontalVelocity =
            Vector3.ProjectOnPlane(_characterController.velocity, Vector3.up);
        // This is the raw speed in units per second, for example 3 at the default move speed.
        float horizontalSpeed = horizontalVelocity.magnitude;

        // Damping smooths changes over about _dampTime seconds, measured in scaled time.
        _animator.SetFloat(
            MoveSpeedParameter,
            horizontalSpeed,
            _dampTime,
            Time.deltaTime
        );
    }

    private void OnValidate()
    {
        _dampTime = Mathf.Max(0f, _dampTime);
    }
}
