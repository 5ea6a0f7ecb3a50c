using UnityEngine;

/// <summary>
/// Keeps optional room feedback separate from the shared flow logic.
/// The silhouette becomes visible when the door countdown starts and
/// hides again with the final ten seconds.
/// </summary>
[DisallowMultipleComponent]
public sealed class RoomExitPresentation : MonoBehaviour
{
    [SerializeField] private GameFlowController _gameFlowController;
    [SerializeField] private GameObject _silhouette;

    private void OnEnable()
    {
        if (_gameFlowController == null)
            return;

        _gameFlowController.StateChanged += HandleStateChanged;
        _gameFlowController.TimerChanged += HandleTimerChanged;
    }

    private void OnDisable()
    {
        if (_gameFlowController == null)
            return;

        _gameFlowController.StateChanged -= HandleStateChanged;
        _gameFlowController.TimerChanged -= HandleTimerChanged;
    }

    /// <summary>
    /// The silhouette is shown again only when a new door countdown starts.
    /// </summary>
    private void HandleStateChanged(RoomFlowState state)
    {
        if (state == RoomFlowState.DoorCountdown && _silhouette != null)
            _silhouette.SetActive(true);
    }

    private void HandleTimerChanged(RoomTimerSnapshot snapshot)
    {
        // This runs on every tick with 10 s or less left, and repeating SetActive(false) has no
        // further effect.
        if (snapshot.IsDoorCountdown && snapshot.RemainingSeconds <= 10f && _silhouette != null)
            _silhouette.SetActive(false);
    }
}
