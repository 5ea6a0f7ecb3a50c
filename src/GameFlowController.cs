/*
 * Runs one room's timed flow as a state machine advanced in Update. A silent grace timer runs
 * until the button is pressed; if it runs out, a visible failure countdown starts with staged
 * warnings. Pressing the button swaps in a door countdown, lights the room and reveals the door.
 * When a countdown expires the player dies and the first room scene reloads, unless an assigned
 * timeout handler takes over. Entering the door fades out and loads the next room scene. All text
 * is driven by reflection on text, color, font and maxVisibleCharacters, and the timers, messages
 * and scene loads coordinate through _state, _timerIsDoorCountdown and the two coroutine handles.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Coordinates the endless room flow: button grace timer, lethal timer, white door and death/restart.
/// </summary>
[DisallowMultipleComponent]
public sealed class GameFlowController : MonoBehaviour
{
    /// <summary>
    /// The room number is clamped to at least 1 in Awake and OnValidate. At 6 or above, entering
    /// the door marks the room Completed instead of loading a scene.
    /// </summary>
    [Header("Room")]
    [SerializeField, Min(1)] private int _roomNumber = 1;
    /// <summary>
    /// Every death reloads this scene, so dying in any room restarts from it.
    /// </summary>
    [SerializeField] private string _firstRoomSceneName = "WhiteDoorRoom";
    /// <summary>
    /// While this is blank, entering the door completes the room in place with a message and loads
    /// nothing.
    /// </summary>
    [SerializeField] private string _nextRoomSceneName = string.Empty;
    [SerializeField] private string _mainMenuSceneName = "WhiteDoorMenu";

    [Header("Timers")]
    [SerializeField, Min(1f)] private float _buttonGraceSeconds = 30f;
    /// <summary>
    /// The 40, 20 and 5 second warnings fire only when this countdown starts above each threshold.
    /// With 30 seconds, for example, the 40 second warning never fires.
    /// </summary>
    [SerializeField, Min(1f)] private float _buttonFailureCountdownSeconds = 60f;
    /// <summary>
    /// Length of the countdown after the button press; in its last 5 seconds the timer turns red
    /// and the lights strobe.
    /// </summary>
    [SerializeField, Min(1f)] private float _doorCountdownSeconds = 60f;
    /// <summary>
    /// Waited in realtime before the death fade begins.
    /// </summary>
    [SerializeField, Min(0f)] private float _deathMessageDuration = 1.5f;
    /// <summary>
    /// The minimum of 0.01 keeps the division in FadeToBlack from dividing by zero.
    /// </summary>
    [SerializeField, Min(0.01f)] private float _fadeDuration = 0.65f;

    [Header("Player")]
    [SerializeField] private Transform _player;
    [SerializeField] private Light _playerLight;
    [SerializeField] private Vector3 _playerLightOffset = new Vector3(0f, 0.16f, 0f);

    [Header("Room Lighting")]
    [SerializeField] private Light _roomLight;
    [SerializeField, Min(0f)] private float _roomLightIntensity = 0.35f;
    [SerializeField] private Color _roomLightColor = new Color(1f, 0.82f, 0.62f);

    [Header("Door")]
    [SerializeField] private GameObject _initialDoorWall;
    [SerializeField] private GameObject _doorRoot;
    [SerializeField] private Light _doorLight;
    /// <summary>
    /// Used only when the door light's own intensity, read in Awake, is zero or below.
    /// </summary>
    [SerializeField, Min(0f)] private float _doorLightIntensity = 4f;

    [Header("Presentation")]
    [Tooltip("Assign a TextMeshProUGUI component. Component is used to avoid a hard compile-time TMP dependency.")]
    [SerializeField] private Component _timerText;
    [Tooltip("Assign a TextMeshProUGUI component. Component is used to avoid a hard compile-time TMP dependency.")]
    [SerializeField] private Component _messageText;
    [SerializeField] private CanvasGroup _timerCanvasGroup;
    [SerializeField] private CanvasGroup _messageCanvasGroup;
    /// <summary>
    /// Starts transparent and click-through; FadeToBlack raises it to opaque and makes it block
    /// raycasts.
    /// </summary>
    [SerializeField] private CanvasGroup _fadeCanvasGroup;

    [Header("Room 6 Override")]
    [Tooltip("Optional component implementing IRoomFlowTimeoutHandler. Intended for room 6 only.")]
    [SerializeField] private MonoBehaviour _timeoutHandler;

    private readonly GameFlowTimer _timer = new GameFlowTimer();
    private RoomFlowState _state;
    /// <summary>
    /// True only while the door countdown runs. It chooses warnings or strobe effects in Update and
    /// marks the published snapshots.
    /// </summary>
    private bool _timerIsDoorCountdown;
    /// <summary>
    /// -1 matches no real second, so the next publish always refreshes; it is reset whenever a new
    /// countdown starts.
    /// </summary>
    private int _lastDisplayedSecond = -1;
    /// <summary>
    /// Captured in Awake before the door light is disabled, so PressButton and the strobe can
    /// restore it.
    /// </summary>
    private float _doorLightOriginalIntensity;
    /// <summary>
    /// When false, the timer text stays empty and its canvas group stays invisible for the whole
    /// room.
    /// </summary>
    private bool _timerFontHasDigits;
    /// <summary>
    /// Cached once in CaptureMessageTextStyle; when null, AnimateMessage types by substring
    /// instead.
    /// </summary>
    private PropertyInfo _messageMaxVisibleCharactersProperty;
    private PropertyInfo _messageColorProperty;
    private Coroutine _messageCoroutine;
    /// <summary>
    /// Holds either the death restart or a scene load, so starting one always stops the other.
    /// </summary>
    private Coroutine _transitionCoroutine;
    private Color _timerNormalColor = Color.white;
    private Vector3 _timerTextBaseScale = Vector3.one;
    private Color _messageNormalColor = Color.white;

    public int RoomNumber => _roomNumber;
    public RoomFlowState State => _state;
    /// <summary>
    /// True in both button phases, so a press during the grace period or the failure countdown
    /// opens the door; later presses are ignored.
    /// </summary>
    public bool CanPressButton => _state == RoomFlowState.WaitingForButton || _state == RoomFlowState.ButtonTimeoutCountdown;
    public float RemainingSeconds => _timer.RemainingSeconds;

    public event Action<RoomFlowState> StateChanged;
    public event Action<RoomTimerSnapshot> TimerChanged;
    public event Action<RoomFlowWarning> WarningRaised;
    public event Action<GameFlowController> TimeExpired;
    public event Action<GameFlowController> DoorEntered;

    private void Awake()
    {
        _roomNumber = Mathf.Max(1, _roomNumber);
        ApplyInitialDarkness();
        ConfigurePlayerFootLight();

        // The wall stands in for the door until PressButton swaps them.
        if (_initialDoorWall != null) _initialDoorWall.SetActive(true);
        if (_doorRoot != null) _doorRoot.SetActive(false);
        if (_doorLight != null)
        {
            _doorLightOriginalIntensity = _doorLight.intensity;
            _doorLight.enabled = false;
        }
        if (_playerLight != null) _playerLight.enabled = true;

        if (_fadeCanvasGroup != null)
        {
            _fadeCanvasGroup.alpha = 0f;
            _fadeCanvasGroup.blocksRaycasts = false;
            _fadeCanvasGroup.interactable = false;
        }

        if (_messageCanvasGroup != null)
        {
            _messageCanvasGroup.alpha = 0f;
            _messageCanvasGroup.blocksRaycasts = false;
            _messageCanvasGroup.interactable = false;
        }

        // Both captures must run before SetText and SetMessage, because SetMessage relies on the
        // cached reflection properties and the timer needs its font check.
        CaptureTimerTextStyle();
        CaptureMessageTextStyle();
        SetText(_timerText, string.Empty);
        SetMessage(string.Empty);
        _state = RoomFlowState.WaitingForButton;
        _timerIsDoorCountdown = false;
        // The grace timer starts without a publish, so no number is shown during this phase.
        _timer.Start(_buttonGraceSeconds);
    }

    private void Update()
    {
        FollowPlayerWithLight();

        // During grace the timer ticks unseen. When it reaches zero, the failure countdown starts,
        // the last shown second resets and a forced publish makes its first number appear at once.
        if (_state == RoomFlowState.WaitingForButton)
        {
            if (_timer.Tick(Time.deltaTime))
            {
                _timerIsDoorCountdown = false;
                _timer.Start(_buttonFailureCountdownSeconds);
                _lastDisplayedSecond = -1;
                SetState(RoomFlowState.ButtonTimeoutCountdown);
                PublishTimer(true);
            }

            // Grace expiry only starts the next countdown; it never reaches the death handling
            // below.
            return;
        }

        // Transitioning, Completed and Dead states stop all ticking.
        if (_state != RoomFlowState.ButtonTimeoutCountdown && _state != RoomFlowState.DoorCountdown)
        {
            return;
        }

        // Keeping the value from before the tick lets each warning fire only on the frame that
        // crosses its threshold. For example, 40.02 falling to 39.99 fires the 40 second warning
        // once.
        float previousRemaining = _timer.RemainingSeconds;
        bool expired = _timer.Tick(Time.deltaTime);
        float remaining = _timer.RemainingSeconds;
        // An unforced publish changes the display only when the rounded-up second changes.
        PublishTimer(false);

        if (!_timerIsDoorCountdown)
        {
            RaiseButtonTimeoutWarnings(previousRemaining, remaining);
        }
        else
        {
            UpdateDoorCriticalEffects(remaining);
        }

        // Expiry is handled after publishing, so listeners see the zero snapshot first.
        if (expired)
        {
            HandleTimerExpired();
        }
    }

    public void PressButton()
    {
        if (!CanPressButton)
        {
            return;
        }

        // Start would overwrite the remaining time anyway; the flag is set before publishing so
        // the snapshot is marked as the door countdown.
        _timer.Stop();
        _timerIsDoorCountdown = true;
        _timer.Start(_doorCountdownSeconds);
        _lastDisplayedSecond = -1;

        if (_roomLight != null)
        {
            _roomLight.color = _roomLightColor;
            _roomLight.intensity = _roomLightIntensity;
            _roomLight.enabled = true;
        }

        if (_initialDoorWall != null) _initialDoorWall.SetActive(false);
        if (_doorRoot != null) _doorRoot.SetActive(true);
        if (_doorLight != null)
        {
            // The same fallback rule is reused each frame in UpdateDoorCriticalEffects.
            _doorLight.intensity = _doorLightOriginalIntensity > 0f ? _doorLightOriginalIntensity : _doorLightIntensity;
            _doorLight.enabled = true;
        }

        // Clears any warning still typing or shown from the failure countdown.
        SetMessage(string.Empty);
        // Restores the normal colour and scale in case the timer was left styled from before.
        SetTimerCriticalStyle(false);
        SetState(RoomFlowState.DoorCountdown);
        PublishTimer(true);
    }

    public void OnPlayerEnteredDoor()
    {
        if (_state != RoomFlowState.DoorCountdown)
        {
            return;
        }

        // A listener may itself start a transition, for example through ReturnToMainMenu. The
        // check below then stops a second scene load.
        DoorEntered?.Invoke(this);

        if (_state == RoomFlowState.Transitioning)
        {
            return;
        }

        // Rooms 6 and up end here: the timer stops and nothing is loaded.
        if (_roomNumber >= 6)
        {
            _timer.Stop();
            SetState(RoomFlowState.Completed);
            return;
        }

        // Without a next scene the room is marked Completed and the player stays in it, with the
        // timer stopped.
        if (string.IsNullOrWhiteSpace(_nextRoomSceneName))
        {
            _timer.Stop();
            SetMessage("Следующая комната ещё не подключена.");
            SetState(RoomFlowState.Completed);
            Debug.LogWarning(
                "WHITE DOOR: room " + (_roomNumber + 1) + " has not been added yet. " +
                "Assign its exact scene name to Next Room Scene Name when P2 provides the scene.", this);
            return;
        }

        // If the scene is missing from Build Settings, an error is logged and the state stays
        // DoorCountdown with the timer running.
        BeginSceneTransition(_nextRoomSceneName, "Next room");
    }

    /// <summary>
    /// Any new message restarts the typing animation and replaces the current message.
    /// </summary>
    public void ShowMessage(string message) => SetMessage(message);

    /// <summary>
    /// Works from every state except Transitioning, Dead included, because BeginSceneTransition
    /// stops a pending death restart.
    /// </summary>
    public void ReturnToMainMenu()
    {
        BeginSceneTransition(_mainMenuSceneName, "Main menu");
    }

    private void ApplyInitialDarkness()
    {
        if (_roomLight != null)
        {
            _roomLight.enabled = false;
        }

        // Black flat ambient light leaves only the foot, room and door lights to light the scene.
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        RenderSettings.ambientLight = Color.black;
        RenderSettings.ambientIntensity = 0f;
    }

    private void ConfigurePlayerFootLight()
    {
        if (_playerLight == null)
        {
            return;
        }

        // A small warm circle under the player's feet.
        _playerLight.type = LightType.Spot;
        _playerLight.color = new Color(1f, 0.64f, 0.40f, 1f);
        _playerLight.intensity = 0.55f;
        _playerLight.range = 2.7f;
        _playerLight.shadows = LightShadows.None;
        _playerLight.bounceIntensity = 0f;
        // This overrides any inspector value for the offset whenever a player light is assigned.
        _playerLightOffset = new Vector3(0f, 0.16f, 0f);
        _playerLight.enabled = true;
    }

    private void FollowPlayerWithLight()
    {
        // Runs every frame before the state checks, so the light keeps following in every state.
        if (_player != null && _playerLight != null && _playerLight.enabled)
        {
            _playerLight.transform.position = _player.position + _playerLightOffset;
        }
    }

    /// <summary>
    /// Each threshold is checked on its own, so one large frame can cross several. For example, 21
    /// falling to 4 fires the 20 and 5 second warnings, and the 5 second message replaces the
    /// other.
    /// </summary>
    private void RaiseButtonTimeoutWarnings(float previousRemaining, float remaining)
    {
        if (previousRemaining > 40f && remaining <= 40f)
        {
            SetMessage("Нажми на неё..");
            WarningRaised?.Invoke(RoomFlowWarning.FortySecondsRemaining);
        }

        if (previousRemaining > 20f && remaining <= 20f)
        {
            SetMessage("Сделай это, иначе пожалеешь");
            WarningRaised?.Invoke(RoomFlowWarning.TwentySecondsRemaining);
        }

        if (previousRemaining > 5f && remaining <= 5f)
        {
            SetMessage("Пока)..");
            WarningRaised?.Invoke(RoomFlowWarning.FiveSecondsRemaining);
        }
    }

    private void UpdateDoorCriticalEffects(float remaining)
    {
        bool critical = remaining <= 5f;
        SetTimerCriticalStyle(critical);

        // Outside the last 5 seconds the base intensities are set again each frame, undoing any
        // strobe.
        if (!critical)
        {
            if (_roomLight != null) _roomLight.intensity = _roomLightIntensity;
            if (_doorLight != null) _doorLight.intensity = _doorLightOriginalIntensity > 0f
                ? _doorLightOriginalIntensity
                : _doorLightIntensity;
            return;
        }

        // Last 5 seconds: red timer pulse + strobe on room and door lights.
        float strobe = Mathf.Lerp(0.42f, 1f, Mathf.Abs(Mathf.Sin(Time.unscaledTime * 17f)));
        if (_roomLight != null) _roomLight.intensity = _roomLightIntensity * strobe;
        if (_doorLight != null)
        {
            float baseIntensity = _doorLightOriginalIntensity > 0f ? _doorLightOriginalIntensity : _doorLightIntensity;
            _doorLight.intensity = baseIntensity * strobe;
        }
    }

    private void PublishTimer(bool force)
    {
        // Rounding up shows 60 for 59.2 and 1 for 0.3, so 0 appears only when the timer has fully
        // run out.
        int displayedSecond = Mathf.CeilToInt(_timer.RemainingSeconds);
        if (!force && displayedSecond == _lastDisplayedSecond)
        {
            return;
        }

        _lastDisplayedSecond = displayedSecond;

        // Listeners still get TimerChanged when the text is hidden; only timerIsCritical depends
        // on visibility.
        bool timerVisible = _timerFontHasDigits && _timerText != null;
        SetText(_timerText, timerVisible ? displayedSecond.ToString() : string.Empty);
        if (_timerCanvasGroup != null) _timerCanvasGroup.alpha = timerVisible ? 1f : 0f;

        // The critical flag is set only for a visible door countdown at 5 seconds or less, never
        // for the failure countdown.
        bool timerIsCritical = timerVisible && _timerIsDoorCountdown && _timer.RemainingSeconds <= 5f;

        TimerChanged?.Invoke(new RoomTimerSnapshot(
            _roomNumber,
            _timer.RemainingSeconds,
            _timer.DurationSeconds,
            _timerIsDoorCountdown,
            timerIsCritical));
    }

    private void HandleTimerExpired()
    {
        _timer.Stop();
        // TimeExpired fires before the custom handler runs, so listeners see the expiry even when
        // death is averted.
        TimeExpired?.Invoke(this);

        // When the handler returns true it takes over. The room becomes Completed unless the
        // handler already moved it to Transitioning or Dead.
        if (_timeoutHandler is IRoomFlowTimeoutHandler customHandler && customHandler.HandleTimeExpired(this))
        {
            if (_state != RoomFlowState.Transitioning && _state != RoomFlowState.Dead)
            {
                SetState(RoomFlowState.Completed);
            }
            return;
        }

        BeginDeath();
    }

    private void BeginDeath()
    {
        // This guard stops a second death, or a death during a scene load.
        if (_state == RoomFlowState.Dead || _state == RoomFlowState.Transitioning)
        {
            return;
        }

        SetState(RoomFlowState.Dead);
        SetMessage("Ты не успел...");
        // Player movement and interaction stay off until the scene reloads.
        SetPlayerInputEnabled(false);
        SetTimerCriticalStyle(false);

        if (_transitionCoroutine != null)
        {
            StopCoroutine(_transitionCoroutine);
        }

        _transitionCoroutine = StartCoroutine(RestartAfterDeath());
    }

    private IEnumerator RestartAfterDeath()
    {
        // Realtime waits keep the restart working when timeScale is zero. If the first room cannot
        // be loaded, the screen stays black in the Dead state.
        yield return new WaitForSecondsRealtime(_deathMessageDuration);
        yield return FadeToBlack();
        if (!CanLoadScene(_firstRoomSceneName, "First room"))
        {
            yield break;
        }

        SceneManager.LoadScene(_firstRoomSceneName);
    }

    private void BeginSceneTransition(string sceneName, string destinationDescription)
    {
        if (_state == RoomFlowState.Transitioning)
        {
            return;
        }

        // Checking the scene before any state change means a failed check leaves the room, timer
        // and input untouched.
        if (!CanLoadScene(sceneName, destinationDescription))
        {
            return;
        }

        SetState(RoomFlowState.Transitioning);
        _timer.Stop();
        SetPlayerInputEnabled(false);

        // Replacing the running coroutine cancels a pending death restart in favour of this load.
        if (_transitionCoroutine != null)
        {
            StopCoroutine(_transitionCoroutine);
        }

        _transitionCoroutine = StartCoroutine(LoadSceneAfterFade(sceneName));
    }

    private IEnumerator LoadSceneAfterFade(string sceneName)
    {
        yield return FadeToBlack();
        SceneManager.LoadScene(sceneName);
    }

    private IEnumerator FadeToBlack()
    {
        // Without a fade group the scene loads on the same frame.
        if (_fadeCanvasGroup == null)
        {
            yield break;
        }

        _fadeCanvasGroup.blocksRaycasts = true;
        // The fade starts from the current alpha, so a partly faded screen keeps going from where
        // it is.
        float startAlpha = _fadeCanvasGroup.alpha;
        float elapsed = 0f;

        while (elapsed < _fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float normalized = Mathf.Clamp01(elapsed / _fadeDuration);
            _fadeCanvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, normalized);
            yield return null;
        }

        // The final snap to 1 covers the last frame, where elapsed may land exactly on the
        // duration.
        _fadeCanvasGroup.alpha = 1f;
    }

    private bool CanLoadScene(string sceneName, string destinationDescription)
    {
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            Debug.LogError("WHITE DOOR: " + destinationDescription + " scene name is not configured in room " + _roomNumber + ".", this);
            return false;
        }

        // CanStreamedLevelBeLoaded reports whether the scene is in the build's scene list, so an
        // unlisted scene is rejected here instead of failing in LoadScene.
        if (!Application.CanStreamedLevelBeLoaded(sceneName))
        {
            Debug.LogError("WHITE DOOR: scene '" + sceneName + "' is not present in Build Settings.", this);
            return false;
        }

        return true;
    }

    private void SetPlayerInputEnabled(bool enabled)
    {
        if (_player == null) return;

        // The components are looked up on every call, and only these two types are toggled.
        PlayerMovement movement = _player.GetComponent<PlayerMovement>();
        if (movement != null) movement.enabled = enabled;

        PlayerInteraction interaction = _player.GetComponent<PlayerInteraction>();
        if (interaction != null) interaction.enabled = enabled;
    }

    private void SetState(RoomFlowState nextState)
    {
        // Setting the same state again raises no StateChanged event.
        if (_state == nextState) return;
        _state = nextState;
        StateChanged?.Invoke(_state);
    }

    private void SetMessage(string message)
    {
        // The running animation is stopped first, so two messages never type over each other.
        if (_messageCoroutine != null)
        {
            StopCoroutine(_messageCoroutine);
            _messageCoroutine = null;
        }

        // An empty message, or no message text target, resets visibility and alpha and hides the
        // group.
        if (string.IsNullOrEmpty(message) || _messageText == null)
        {
            SetText(_messageText, string.Empty);
            SetMessageVisibleCharacters(int.MaxValue);
            SetMessageTextAlpha(1f);
            if (_messageCanvasGroup != null) _messageCanvasGroup.alpha = 0f;
            return;
        }

        SetText(_messageText, message);
        // Visible characters drop to zero before the coroutine starts, so the full text never
        // flashes for a frame.
        SetMessageVisibleCharacters(0);
        SetMessageTextAlpha(1f);
        if (_messageCanvasGroup != null) _messageCanvasGroup.alpha = 1f;
        _messageCoroutine = StartCoroutine(AnimateMessage(message));
    }

    /// <summary>
    /// Types at 34 characters per second, holds for 5 seconds, then fades over 0.45 seconds, all in
    /// realtime. A 20 character message takes about 0.59 seconds to type.
    /// </summary>
    private IEnumerator AnimateMessage(string message)
    {
        const float visibleDuration = 5f;
        const float fadeDuration = 0.45f;

        int characterCount = message.Length;
        float characterDelay = 1f / 34f;
        for (int visibleCharacters = 1; visibleCharacters <= characterCount; visibleCharacters++)
        {
            if (_messageMaxVisibleCharactersProperty != null)
            {
                SetMessageVisibleCharacters(visibleCharacters);
            }
            else
            {
                // Without maxVisibleCharacters the text itself is cut to a growing substring.
                SetText(_messageText, message.Substring(0, visibleCharacters));
            }

            yield return new WaitForSecondsRealtime(characterDelay);
        }

        yield return new WaitForSecondsRealtime(visibleDuration);

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float alpha = 1f - Mathf.Clamp01(elapsed / fadeDuration);
            // The fade uses the canvas group when one exists and the text colour's alpha
            // otherwise.
            if (_messageCanvasGroup != null)
            {
                _messageCanvasGroup.alpha = alpha;
            }
            else
            {
                SetMessageTextAlpha(alpha);
            }
            yield return null;
        }

        // After fading, the text is cleared and the visibility and alpha are reset for the next
        // message.
        SetText(_messageText, string.Empty);
        SetMessageVisibleCharacters(int.MaxValue);
        SetMessageTextAlpha(1f);
        if (_messageCanvasGroup != null) _messageCanvasGroup.alpha = 0f;
        _messageCoroutine = null;
    }

    private void CaptureMessageTextStyle()
    {
        if (_messageText == null)
        {
            return;
        }

        Type textType = _messageText.GetType();
        _messageMaxVisibleCharactersProperty = textType.GetProperty("maxVisibleCharacters", BindingFlags.Public | BindingFlags.Instance);
        _messageColorProperty = textType.GetProperty("color", BindingFlags.Public | BindingFlags.Instance);

        if (_messageColorProperty != null && _messageColorProperty.CanRead && _messageColorProperty.PropertyType == typeof(Color))
        {
            // The captured colour is the base that SetMessageTextAlpha later scales.
            if (_messageColorProperty.GetValue(_messageText) is Color color)
            {
                _messageNormalColor = color;
            }
        }
    }

    private void SetMessageVisibleCharacters(int visibleCharacters)
    {
        // If the property is missing, read-only or not an int, the call does nothing.
        if (_messageText == null || _messageMaxVisibleCharactersProperty == null || !_messageMaxVisibleCharactersProperty.CanWrite || _messageMaxVisibleCharactersProperty.PropertyType != typeof(int))
        {
            return;
        }

        _messageMaxVisibleCharactersProperty.SetValue(_messageText, visibleCharacters);
    }

    private void SetMessageTextAlpha(float alpha)
    {
        if (_messageText == null || _messageColorProperty == null || !_messageColorProperty.CanWrite || _messageColorProperty.PropertyType != typeof(Color))
        {
            return;
        }

        Color color = _messageNormalColor;
        // The requested alpha multiplies the captured alpha. A base alpha of 0.8 at 0.5 gives 0.4.
        color.a *= Mathf.Clamp01(alpha);
        _messageColorProperty.SetValue(_messageText, color);
    }

    private static void SetText(Component target, string value)
    {
        if (target == null)
        {
            return;
        }

        // The property is looked up again on every call; a target without a writable string text
        // property is silently skipped.
        PropertyInfo textProperty = target.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
        if (textProperty != null && textProperty.CanWrite && textProperty.PropertyType == typeof(string))
        {
            textProperty.SetValue(target, value);
        }
    }

    private void CaptureTimerTextStyle()
    {
        if (_timerText == null)
        {
            return;
        }

        _timerTextBaseScale = _timerText.transform.localScale;

        Type textType = _timerText.GetType();
        // The font must expose a public HasCharacters(string) method that returns true for all ten
        // digits. A missing font or method, or a non-bool result, hides the timer.
        PropertyInfo fontProperty = textType.GetProperty("font", BindingFlags.Public | BindingFlags.Instance);
        object fontAsset = fontProperty != null && fontProperty.CanRead ? fontProperty.GetValue(_timerText) : null;
        MethodInfo hasCharactersMethod = fontAsset != null
            ? fontAsset.GetType().GetMethod("HasCharacters", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(string) }, null)
            : null;

        _timerFontHasDigits = hasCharactersMethod != null &&
                              hasCharactersMethod.Invoke(fontAsset, new object[] { "0123456789" }) is bool hasDigits &&
                              hasDigits;

        if (_timerCanvasGroup != null)
        {
            // The timer group stays invisible until PublishTimer shows it.
            _timerCanvasGroup.alpha = 0f;
            _timerCanvasGroup.blocksRaycasts = false;
            _timerCanvasGroup.interactable = false;
        }

        if (!_timerFontHasDigits)
        {
            SetText(_timerText, string.Empty);
            Debug.LogError(
                "WHITE DOOR: Timer hidden because the assigned TMP Font Asset does not contain all digits 0-9.",
                this);
        }

        PropertyInfo colorProperty = textType.GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
        if (colorProperty != null && colorProperty.CanRead && colorProperty.PropertyType == typeof(Color))
        {
            if (colorProperty.GetValue(_timerText) is Color color)
            {
                _timerNormalColor = color;
            }
        }
    }

    private void SetTimerCriticalStyle(bool critical)
    {
        if (_timerText == null || !_timerFontHasDigits)
        {
            return;
        }

        // Does nothing when the font lacks digits, because the timer is hidden then.
        PropertyInfo colorProperty = _timerText.GetType().GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
        if (colorProperty != null && colorProperty.CanWrite && colorProperty.PropertyType == typeof(Color))
        {
            colorProperty.SetValue(_timerText, critical ? Color.red : _timerNormalColor);
        }

        if (critical)
        {
            // PingPong moves between 0 and 0.18, so the scale swings between 1.12 and 1.30 times
            // the base. The pulse advances only because this runs every frame in the critical
            // window.
            float pulse = 1.12f + Mathf.PingPong(Time.unscaledTime * 0.65f, 0.18f);
            _timerText.transform.localScale = _timerTextBaseScale * pulse;
        }
        else
        {
            _timerText.transform.localScale = _timerTextBaseScale;
        }
    }

    private void OnValidate()
    {
        // The same minimums are applied again to values edited in the inspector.
        _roomNumber = Mathf.Max(1, _roomNumber);
        _buttonGraceSeconds = Mathf.Max(1f, _buttonGraceSeconds);
        _buttonFailureCountdownSeconds = Mathf.Max(1f, _buttonFailureCountdownSeconds);
        _doorCountdownSeconds = Mathf.Max(1f, _doorCountdownSeconds);
        _deathMessageDuration = Mathf.Max(0f, _deathMessageDuration);
        _fadeDuration = Mathf.Max(0.01f, _fadeDuration);
        _roomLightIntensity = Mathf.Max(0f, _roomLightIntensity);
        _doorLightIntensity = Mathf.Max(0f, _doorLightIntensity);
    }
}

/// <summary>
/// Deterministic time accumulator.
/// </summary>
public sealed class GameFlowTimer
{
    public float DurationSeconds { get; private set; }
    public float RemainingSeconds { get; private set; }
    public bool IsRunning { get; private set; }

    public void Start(float durationSeconds)
    {
        // A negative duration becomes zero. A zero-length timer never runs, so Tick never reports
        // its expiry.
        DurationSeconds = Mathf.Max(0f, durationSeconds);
        RemainingSeconds = DurationSeconds;
        IsRunning = DurationSeconds > 0f;
    }

    /// <summary>Returns true only on the single tick where the timer reached zero.</summary>
    public bool Tick(float deltaTime)
    {
        if (!IsRunning)
        {
            return false;
        }

        // A negative delta counts as zero, and the remaining time never drops below zero.
        RemainingSeconds = Mathf.Max(0f, RemainingSeconds - Mathf.Max(0f, deltaTime));
        if (RemainingSeconds > 0f)
        {
            return false;
        }

        IsRunning = false;
        return true;
    }

    public void Stop()
    {
        // Stop keeps the remaining time, so RemainingSeconds still reads the value it stopped at.
        IsRunning = false;
    }
}

/// <summary>
/// An immutable value passed to TimerChanged listeners for each published timer update.
/// </summary>
public readonly struct RoomTimerSnapshot
{
    public int RoomNumber { get; }
    public float RemainingSeconds { get; }
    public float DurationSeconds { get; }
    public bool IsDoorCountdown { get; }
    public bool IsCritical { get; }

    public RoomTimerSnapshot(int roomNumber, float remainingSeconds, float durationSeconds, bool isDoorCountdown, bool isCritical)
    {
        RoomNumber = roomNumber;
        RemainingSeconds = remainingSeconds;
        DurationSeconds = durationSeconds;
        IsDoorCountdown = isDoorCountdown;
        IsCritical = isCritical;
    }
}

/// <summary>
/// The phases of a room. RoomMisleadingMessages matches the first three by name.
/// </summary>
public enum RoomFlowState
{
    WaitingForButton,
    ButtonTimeoutCountdown,
    DoorCountdown,
    Transitioning,
    Completed,
    Dead
}

/// <summary>
/// These warnings are raised only during the button failure countdown, once each on the frame their
/// threshold is crossed.
/// </summary>
public enum RoomFlowWarning
{
    FortySecondsRemaining,
    TwentySecondsRemaining,
    FiveSecondsRemaining
}

/// <summary>
/// Takes over when a room's countdown expires; returning true stops the default death.
/// </summary>
public interface IRoomFlowTimeoutHandler
{
    /// <summary>
    /// Returning false lets the controller continue with its usual death and restart.
    /// </summary>
    bool HandleTimeExpired(GameFlowController flow);
}
