/*
 * Runs a pause overlay with three mutually exclusive panels: the pause menu, settings and quit
 * confirmation. Pausing saves the current time scale and cursor state, sets the time scale to 0
 * and frees the cursor. Resuming, restarting, quitting and disabling restore them. The
 * panel-switching methods do nothing unless the game is paused, except OpenSettings, which pauses
 * first. Esc backs out one level at a time. A music slider forwards its value to the shared music
 * manager instance.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Pause menu for a room scene.
/// Pause UI begins hidden, Esc toggles it, time freezes, and the cursor stays
/// visible while paused. The menu can open settings, restart the current room
/// or quit after a confirmation.
/// </summary>
[DisallowMultipleComponent]
public sealed class WhiteDoorPauseMenu : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField]
    private GameFlowController _flowController;

    [SerializeField]
    private GameObject _pausePanel;

    [SerializeField]
    private GameObject _settingsPanel;

    [SerializeField]
    private GameObject _quitConfirmationPanel;

    [Header("Buttons")]
    [SerializeField]
    private Button _pauseToggleButton;

    [SerializeField]
    private Button _resumeButton;

    [SerializeField]
    private Button _settingsButton;

    [SerializeField]
    private Button _restartButton;

    [SerializeField]
    private Button _backButton;

    [SerializeField]
    private Button _quitButton;

    [SerializeField]
    private Button _confirmQuitButton;

    [SerializeField]
    private Button _cancelQuitButton;

    [Header("Audio")]
    [SerializeField]
    private Slider _musicVolumeSlider;

    /// <summary>
    /// Set to true only by PauseGame. Cleared by ResumeGame, ConfirmQuit, RestartCurrentRoom and
    /// OnDisable.
    /// </summary>
    private bool _isPaused;
    /// <summary>
    /// True between a pause capture and the next RestoreCursor, so the saved cursor state is
    /// applied back at most once.
    /// </summary>
    private bool _cursorStateCaptured;
    private CursorLockMode _previousCursorLockMode;
    private bool _previousCursorVisible;
    /// <summary>
    /// Never stored as 0. PauseGame substitutes 1 when time is already frozen, so a scale of 0 at
    /// pause gives 1 on resume.
    /// </summary>
    private float _timeScaleBeforePause = 1f;

    private void Awake()
    {
        if (_pauseToggleButton != null)
        {
            _pauseToggleButton.onClick.AddListener(PauseGame);
        }

        if (_pausePanel != null)
        {
            // Panels are hidden in Awake whatever their saved active state, so the room always
            // starts with no pause UI showing.
            _pausePanel.SetActive(false);
        }

        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        if (_resumeButton != null)
        {
            _resumeButton.onClick.AddListener(ResumeGame);
        }

        if (_settingsButton != null)
        {
            _settingsButton.onClick.AddListener(OpenSettings);
        }

        if (_restartButton != null)
        {
            _restartButton.onClick.AddListener(RestartCurrentRoom);
        }

        if (_backButton != null)
        {
            _backButton.onClick.AddListener(CloseSettings);
        }

        if (_quitButton != null)
        {
            _quitButton.onClick.AddListener(OpenQuitConfirmation);
        }

        if (_confirmQuitButton != null)
        {
            _confirmQuitButton.onClick.AddListener(ConfirmQuit);
        }

        if (_cancelQuitButton != null)
        {
            _cancelQuitButton.onClick.AddListener(CancelQuitConfirmation);
        }

        if (_musicVolumeSlider != null)
        {
            // The range is forced to 0 to 1 here, overriding the inspector, before the volume
            // listener is added.
            _musicVolumeSlider.minValue = 0f;
            _musicVolumeSlider.maxValue = 1f;
            _musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
        }
    }

    private void Start()
    {
        WhiteDoorMusicManager musicManager =
            WhiteDoorMusicManager.Instance;

        if (_musicVolumeSlider != null
            && musicManager != null)
        {
            // SetValueWithoutNotify shows the stored volume without calling SetMusicVolume back
            // into the manager.
            _musicVolumeSlider.SetValueWithoutNotify(
                musicManager.Volume
            );
        }
    }

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null
            || !keyboard.escapeKey.wasPressedThisFrame)
        {
            return;
        }

        // Esc closes the innermost open layer: the quit confirmation first, then settings, and
        // only from the plain pause panel does it resume. Esc never confirms a quit.
        if (_isPaused)
        {
            if (_quitConfirmationPanel != null
                && _quitConfirmationPanel.activeSelf)
            {
                CancelQuitConfirmation();
            }
            else if (_settingsPanel != null
                && _settingsPanel.activeSelf)
            {
                CloseSettings();
            }
            else
            {
                ResumeGame();
            }
        }
        else
        {
            PauseGame();
        }
    }

    public void PauseGame()
    {
        // A second pause is ignored so the saved time scale and cursor state are not overwritten
        // with the paused values of 0 and a visible, unlocked cursor.
        if (_isPaused || IsFlowEnding())
        {
            return;
        }

        // If time is already 0 when pausing, 1 is stored instead, so resuming cannot leave the
        // game frozen.
        _timeScaleBeforePause =
            Time.timeScale > 0f ? Time.timeScale : 1f;
        _previousCursorLockMode = Cursor.lockState;
        _previousCursorVisible = Cursor.visible;
        _cursorStateCaptured = true;

        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        _isPaused = true;

        // Pausing always opens on the main panel, even if a sub-panel was left active.
        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(true);
        }
    }

    public void ResumeGame()
    {
        if (!_isPaused)
        {
            return;
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(false);
        }

        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        _isPaused = false;
        // Restores the stored scale, so 0.5 before pausing gives 0.5 again. The fallback to 1
        // covers a non-positive value.
        Time.timeScale = _timeScaleBeforePause > 0f
            ? _timeScaleBeforePause
            : 1f;
        RestoreCursor();
    }

    public void OpenSettings()
    {
        // Settings may be opened while unpaused; the game pauses first.
        if (!_isPaused)
        {
            PauseGame();
        }

        // PauseGame can refuse while the flow is ending. This check stops settings from opening
        // over an unpaused game.
        if (!_isPaused)
        {
            return;
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(true);
        }
    }

    public void CloseSettings()
    {
        if (!_isPaused)
        {
            return;
        }

        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(true);
        }
    }

    public void OpenQuitConfirmation()
    {
        // A confirmation is useful, yet Esc/Cancel must not be the exit path.
        if (!_isPaused)
        {
            return;
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(false);
        }

        if (_settingsPanel != null)
        {
            _settingsPanel.SetActive(false);
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(true);
        }
    }

    public void CancelQuitConfirmation()
    {
        if (!_isPaused)
        {
            return;
        }

        if (_quitConfirmationPanel != null)
        {
            _quitConfirmationPanel.SetActive(false);
        }

        if (_pausePanel != null)
        {
            _pausePanel.SetActive(true);
        }
    }

    public void ConfirmQuit()
    {
        if (!_isPaused)
        {
            return;
        }

        // Time and cursor are restored before Application.Quit, which does nothing in the editor,
        // so play there continues unpaused.
        _isPaused = false;
        Time.timeScale = 1f;
        RestoreCursor();
        Application.Quit();
    }

    public void SetMusicVolume(float value)
    {
        WhiteDoorMusicManager musicManager =
            WhiteDoorMusicManager.Instance;

        if (musicManager != null)
        {
            // Without a music manager instance the slider change is dropped.
            musicManager.SetVolume(value);
        }
    }

    public void RestartCurrentRoom()
    {
        // The time scale is global, so it is reset before loading; otherwise the reloaded scene
        // would start at 0.
        Time.timeScale = 1f;
        _isPaused = false;
        RestoreCursor();

        string sceneName = SceneManager.GetActiveScene().name;
        // A blank active scene name skips the reload, but time and cursor have already been
        // restored.
        if (!string.IsNullOrWhiteSpace(sceneName))
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    private bool IsFlowEnding()
    {
        if (_flowController == null)
        {
            return false;
        }

        return _flowController.State == RoomFlowState.Transitioning
               || _flowController.State == RoomFlowState.Completed;
    }

    private void RestoreCursor()
    {
        if (!_cursorStateCaptured)
        {
            return;
        }

        Cursor.lockState = _previousCursorLockMode;
        Cursor.visible = _previousCursorVisible;
        // Clearing the flag turns later calls into no-ops until the next pause captures the cursor
        // again.
        _cursorStateCaptured = false;
    }

    private void OnDisable()
    {
        // Never leave the game permanently paused because of a scene/object change.
        if (_isPaused)
        {
            // This also runs when the scene unloads, so a paused menu being torn down resets the
            // global time scale to 1 rather than to the saved value.
            Time.timeScale = 1f;
            _isPaused = false;
            RestoreCursor();
        }
    }

    private void OnDestroy()
    {
        // Removes the listeners added in Awake, so buttons that outlive this menu stop calling
        // into it.
        if (_pauseToggleButton != null)
        {
            _pauseToggleButton.onClick.RemoveListener(PauseGame);
        }

        if (_resumeButton != null)
        {
            _resumeButton.onClick.RemoveListener(ResumeGame);
        }

        if (_settingsButton != null)
        {
            _settingsButton.onClick.RemoveListener(OpenSettings);
        }

        if (_restartButton != null)
        {
            _restartButton.onClick.RemoveListener(RestartCurrentRoom);
        }

        if (_backButton != null)
        {
            _backButton.onClick.RemoveListener(CloseSettings);
        }

        if (_quitButton != null)
        {
            _quitButton.onClick.RemoveListener(OpenQuitConfirmation);
        }

        if (_confirmQuitButton != null)
        {
            _confirmQuitButton.onClick.RemoveListener(ConfirmQuit);
        }

        if (_cancelQuitButton != null)
        {
            _cancelQuitButton.onClick.RemoveListener(CancelQuitConfirmation);
        }

        if (_musicVolumeSlider != null)
        {
            _musicVolumeSlider.onValueChanged.RemoveListener(SetMusicVolume);
        }
    }
}
