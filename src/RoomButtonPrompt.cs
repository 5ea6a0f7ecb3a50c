/*
 * Each frame measures the player's horizontal distance to this object. While that distance is
 * within _showDistance and the button can still be pressed, the prompt object is shown and the
 * RoomButtonInteractable is told the player is near. Otherwise the prompt is hidden and not-near
 * is reported. Missing references and disabling both fall back to that hidden, not-near state.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class RoomButtonPrompt : MonoBehaviour
{
    [SerializeField]
    private Transform _player;

    [SerializeField]
    private GameObject _promptRoot;

    [SerializeField]
    private RoomButtonInteractable _buttonInteractable;

    [SerializeField, Min(0.1f)]
    private float _showDistance = 1.8f;

    private void Awake()
    {
        if (_buttonInteractable == null)
        {
            _buttonInteractable = GetComponent<RoomButtonInteractable>();
        }

        SetPromptVisible(false);
    }

    private void Update()
    {
        if (_player == null || _promptRoot == null || _buttonInteractable == null)
        {
            if (_buttonInteractable != null)
            {
                _buttonInteractable.SetPlayerNearby(false);
            }

            SetPromptVisible(false);
            return;
        }

        var playerOffset = _player.position - transform.position;
        // Dropping Y compares only floor distance, so a jump or height difference doesn't hide the
        // prompt.
        playerOffset.y = 0f;

        // Squared values avoid a square root. With the default 1.8 the limit is 3.24, so an offset
        // of (1, 1.5) gives 3.25 and is just outside.
        var playerIsNear = playerOffset.sqrMagnitude <= _showDistance * _showDistance
            && _buttonInteractable.CanInteract;

        _buttonInteractable.SetPlayerNearby(playerIsNear);
        SetPromptVisible(playerIsNear);
    }

    private void OnDisable()
    {
        if (_buttonInteractable != null)
        {
            _buttonInteractable.SetPlayerNearby(false);
        }

        SetPromptVisible(false);
    }

    private void SetPromptVisible(bool visible)
    {
        // SetActive is called only on a change, not on every frame.
        if (_promptRoot != null && _promptRoot.activeSelf != visible)
        {
            _promptRoot.SetActive(visible);
        }
    }

    private void OnValidate()
    {
        // Keeps the distance at no less than 0.1 whenever it is edited in the editor.
        _showDistance = Mathf.Max(0.1f, _showDistance);
    }
}
