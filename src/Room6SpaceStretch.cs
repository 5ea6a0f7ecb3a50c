/*
 * Lengthens the room as the player walks toward the exit during the door countdown. Forward motion
 * along the camera's horizontal facing is accumulated. The exit wall pieces are pushed that far
 * ahead, while floor and side sections stretch to fill the gap. Awake checks references, fixes the
 * forward direction once and caches base positions, scales and renderer lengths.
 * HandleStateChanged resets and starts stretching when the countdown begins, and stops it on
 * completion, transition or death. Update then adds only positive forward movement each frame, so
 * walking away never shrinks the room.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Stretches the room geometry during Room 6's door countdown
/// as the player moves toward the exit.
/// </summary>
[DefaultExecutionOrder(100)]
[DisallowMultipleComponent]
public sealed class Room6SpaceStretch : MonoBehaviour
{
    [Header("Shared flow and movement")]
    [SerializeField] private GameFlowController _flow;
    [SerializeField] private Transform _player;
    [SerializeField] private Transform _camera;

    [Header("Geometry that moves with the exit wall")]
    [SerializeField] private Transform[] _frontWallSegments = new Transform[0];

    [Header("Floor and side walls that lengthen")]
    [SerializeField] private Transform[] _stretchSections = new Transform[0];

    private Vector3 _forwardDirection;
    private Vector3 _lastPlayerPosition;
    private Vector3[] _frontBasePositions;
    private Vector3[] _sectionBasePositions;
    private Vector3[] _sectionBaseScales;
    private float[] _sectionBaseLengths;
    private float _totalExtension;
    private bool _isStretching;

    private void Awake()
    {
        if (_camera == null && Camera.main != null)
            _camera = Camera.main.transform;

        if (_camera == null || _player == null || _flow == null)
        {
            Debug.LogError("[WHITE DOOR Room 6] Space stretching is missing its flow, player, or camera reference.", this);
            enabled = false;
            return;
        }

        // Forward is fixed here from the camera's facing flattened onto the ground plane. Later
        // camera turns do not change it.
        _forwardDirection = Vector3.ProjectOnPlane(_camera.forward, Vector3.up);

        // A camera looking straight up or down projects to nearly zero, which cannot be normalized
        // into a direction.
        if (_forwardDirection.sqrMagnitude < 0.0001f)
        {
            Debug.LogError("[WHITE DOOR Room 6] Camera forward direction has no horizontal component.", this);
            enabled = false;
            return;
        }

        _forwardDirection.Normalize();
        CacheBaseGeometry();
    }

    private void OnEnable()
    {
        if (_flow != null)
            _flow.StateChanged += HandleStateChanged;
    }

    private void OnDisable()
    {
        if (_flow != null)
            _flow.StateChanged -= HandleStateChanged;

        _isStretching = false;
    }

    private void Update()
    {
        if (!_isStretching || _flow == null || _flow.State != RoomFlowState.DoorCountdown || _player == null)
            return;

        Vector3 currentPlayerPosition = _player.position;
        // Dot product with the unit forward vector gives the distance moved toward the exit this
        // frame. Sideways motion contributes nothing.
        float forwardProgress = Vector3.Dot(currentPlayerPosition - _lastPlayerPosition, _forwardDirection);
        _lastPlayerPosition = currentPlayerPosition;

        // Backward frames are discarded while the reference position still updates. Walking back 1
        // m and forward again therefore adds 1 m of extension.
        if (forwardProgress <= 0.0001f)
            return;

        _totalExtension += forwardProgress;
        ApplyExtension();
    }

    private void HandleStateChanged(RoomFlowState state)
    {
        if (state == RoomFlowState.DoorCountdown)
        {
            BeginStretching();
            return;
        }

        if (state == RoomFlowState.Completed || state == RoomFlowState.Transitioning || state == RoomFlowState.Dead)
            _isStretching = false;
    }

    private void BeginStretching()
    {
        if (_player == null)
            return;

        // A new countdown resets the extension to zero and measures from where the player stands.
        // Calling ApplyExtension snaps the geometry to its base.
        _totalExtension = 0f;
        _lastPlayerPosition = _player.position;
        _isStretching = true;
        ApplyExtension();
    }

    private void CacheBaseGeometry()
    {
        _frontBasePositions = new Vector3[_frontWallSegments.Length];

        for (int i = 0; i < _frontWallSegments.Length; i++)
        {
            if (_frontWallSegments[i] != null)
                _frontBasePositions[i] = _frontWallSegments[i].position;
        }

        _sectionBasePositions = new Vector3[_stretchSections.Length];
        _sectionBaseScales = new Vector3[_stretchSections.Length];
        _sectionBaseLengths = new float[_stretchSections.Length];

        for (int i = 0; i < _stretchSections.Length; i++)
        {
            Transform section = _stretchSections[i];

            if (section == null)
                continue;

            _sectionBasePositions[i] = section.position;
            _sectionBaseScales[i] = section.localScale;

            Renderer sectionRenderer = section.GetComponent<Renderer>();

            if (sectionRenderer == null)
                sectionRenderer = section.GetComponentInChildren<Renderer>();

            // A section without a renderer, or with zero depth, disables the whole component.
            // Caching also stops there, leaving later lengths at zero.
            if (sectionRenderer == null || sectionRenderer.bounds.size.z <= 0.0001f)
            {
                Debug.LogError("[WHITE DOOR Room 6] A stretch section has no usable Renderer: " + section.name, section);
                enabled = false;
                return;
            }

            // The length is the world-space z extent of the bounds, and it is the basis for
            // scaling local z.
            _sectionBaseLengths[i] = sectionRenderer.bounds.size.z;
        }
    }

    private void ApplyExtension()
    {
        for (int i = 0; i < _frontWallSegments.Length; i++)
        {
            Transform wallSegment = _frontWallSegments[i];

            if (wallSegment != null)
                wallSegment.position = _frontBasePositions[i] + _forwardDirection * _totalExtension;
        }

        for (int i = 0; i < _stretchSections.Length; i++)
        {
            Transform section = _stretchSections[i];

            if (section == null || _sectionBaseLengths[i] <= 0.0001f)
                continue;

            // The centre moves half as far as the wall. For a centred section, the rear edge then
            // stays put while the front edge follows the wall.
            section.position = _sectionBasePositions[i] + _forwardDirection * (_totalExtension * 0.5f);

            Vector3 stretchedScale = _sectionBaseScales[i];
            // A section 4 long with an extension of 2 gets its z scale multiplied by (4 + 2) / 4 =
            // 1.5, making it 6 long.
            stretchedScale.z *= (_sectionBaseLengths[i] + _totalExtension) / _sectionBaseLengths[i];
            section.localScale = stretchedScale;
        }
    }
}
