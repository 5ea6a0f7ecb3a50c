/*
 * Plays the room's ending once the door countdown runs out, acting as the flow's timeout handler.
 * It also listens to TimerChanged and posts two warnings as the countdown nears zero.
 * HandleTimeExpired claims the timeout once, disables player movement and interaction, and records
 * the light state. It then starts a coroutine that flickers the lights, fades them out while a
 * full-screen image fades to black, shows two ending lines in turn and finally asks the flow to
 * return to the main menu. CaptureLightState must run before ApplyLightFactor, which does nothing
 * without those records. All timing is unscaled, so a zero time scale does not stall the ending.
 */
using System.Collections;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the Room 6 ending transition after the door countdown expires.
/// </summary>
[DisallowMultipleComponent]
public sealed class Room6EndingController : MonoBehaviour, IRoomFlowTimeoutHandler
{
    [Header("Shared flow")]
    [SerializeField] private GameFlowController _flow;
    [SerializeField] private Transform _player;

    [Header("Room lighting")]
    [SerializeField] private Light[] _lightsToFade = new Light[0];
    [SerializeField, Min(0.1f)] private float _flickerDuration = 0.9f;
    [SerializeField, Min(0.1f)] private float _blackoutDuration = 1.5f;

    [Header("Ending presentation")]
    [SerializeField] private Image _blackoutImage;
    [SerializeField] private CanvasGroup _messagesGroup;
    /// <summary>
    /// May be any component with a public writable string property named text, because SetText
    /// writes it through reflection.
    /// </summary>
    [SerializeField] private Component _firstEndingText;
    [SerializeField] private Component _secondEndingText;
    [SerializeField, Min(0.1f)] private float _messageDisplayDuration = 1.6f;

    private bool _endingStarted;
    private bool _tenSecondWarningShown;
    private bool _fiveSecondWarningShown;
    /// <summary>
    /// Indexed in parallel with _lightsToFade and filled only when the ending starts.
    /// </summary>
    private float[] _originalLightIntensities;
    private bool[] _originalLightEnabledStates;

    private void Awake()
    {
        SetBlackoutAlpha(0f);

        if (_messagesGroup != null)
        {
            _messagesGroup.alpha = 0f;
            _messagesGroup.interactable = false;
            _messagesGroup.blocksRaycasts = false;
        }

        SetText(_firstEndingText, string.Empty);
        SetText(_secondEndingText, string.Empty);
    }

    private void OnEnable()
    {
        if (_flow != null)
            _flow.TimerChanged += HandleTimerChanged;
    }

    private void OnDisable()
    {
        if (_flow != null)
            _flow.TimerChanged -= HandleTimerChanged;
    }

    public bool HandleTimeExpired(GameFlowController flow)
    {
        // A controller bound to one flow declines timeouts from any other flow by returning false.
        // An unassigned _flow adopts whichever flow calls.
        if (_flow != null && flow != _flow)
            return false;

        _flow = flow;

        // Repeat calls still report the timeout as handled but start nothing new.
        if (_endingStarted)
            return true;

        _endingStarted = true;
        _tenSecondWarningShown = true;
        _fiveSecondWarningShown = true;

        // Clears whatever message the flow is showing before the ending begins.
        if (_flow != null)
            _flow.ShowMessage(string.Empty);

        DisablePlayerControls();
        CaptureLightState();
        StartCoroutine(PlayEndingSequence());
        return true;
    }

    private void HandleTimerChanged(RoomTimerSnapshot snapshot)
    {
        // Warnings only fire during the door countdown and never after the ending has started.
        if (_endingStarted || !snapshot.IsDoorCountdown || _flow == null)
            return;

        // The ten-second warning needs a snapshot within (5, 10]. If the timer jumps from 10.2
        // straight to 4.9, only the five-second warning appears.
        if (!_tenSecondWarningShown && snapshot.RemainingSeconds <= 10f && snapshot.RemainingSeconds > 5f)
        {
            _tenSecondWarningShown = true;
            _flow.ShowMessage("Выходи быстрее!");
        }

        if (!_fiveSecondWarningShown && snapshot.RemainingSeconds <= 5f)
        {
            _fiveSecondWarningShown = true;
            _flow.ShowMessage("Тебе стоит уйти");
        }
    }

    private void DisablePlayerControls()
    {
        if (_player == null)
            return;

        PlayerMovement movement = _player.GetComponent<PlayerMovement>();
        if (movement != null)
            movement.enabled = false;

        PlayerInteraction interaction = _player.GetComponent<PlayerInteraction>();
        if (interaction != null)
            interaction.enabled = false;
    }

    private void CaptureLightState()
    {
        // Arrays are sized to the light list so their indexes match. Null slots keep false as
        // their enabled state, so ApplyLightFactor skips them.
        _originalLightIntensities = new float[_lightsToFade.Length];
        _originalLightEnabledStates = new bool[_lightsToFade.Length];

        for (int i = 0; i < _lightsToFade.Length; i++)
        {
            Light lightSource = _lightsToFade[i];

            if (lightSource == null)
                continue;

            _originalLightIntensities[i] = lightSource.intensity;
            _originalLightEnabledStates[i] = lightSource.enabled;
        }
    }

    private IEnumerator PlayEndingSequence()
    {
        float elapsed = 0f;

        while (elapsed < _flickerDuration)
        {
            // The absolute sine at 31 radians per second swings between 0 and 1. Lerp maps it to
            // 0.08–1 of each light's original intensity.
            float flicker = Mathf.Lerp(0.08f, 1f, Mathf.Abs(Mathf.Sin(Time.unscaledTime * 31f)));
            ApplyLightFactor(flicker);
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        elapsed = 0f;

        while (elapsed < _blackoutDuration)
        {
            // normalized runs from 0 to 1 across the blackout. Halfway through a 1.5 s blackout it
            // is 0.5: lights reach at most half their original intensity, times a 0.3–1 flicker,
            // and the overlay is half opaque.
            float normalized = Mathf.Clamp01(elapsed / _blackoutDuration);
            float flicker = Mathf.Lerp(0.3f, 1f, Mathf.Abs(Mathf.Sin(Time.unscaledTime * 19f)));

            ApplyLightFactor((1f - normalized) * flicker);
            SetBlackoutAlpha(normalized);

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Forces the exact end state, since the last loop frame can stop short of 1.
        ApplyLightFactor(0f);
        DisableRoomLights();
        SetBlackoutAlpha(1f);

        SetText(_firstEndingText, "Вот и всё...");
        SetText(_secondEndingText, string.Empty);
        if (_messagesGroup != null)
            _messagesGroup.alpha = 1f;

        // Realtime waits keep the messages on screen for the set duration even at a zero time
        // scale.
        yield return new WaitForSecondsRealtime(_messageDisplayDuration);

        SetText(_firstEndingText, string.Empty);
        SetText(_secondEndingText, "Свет погаснул...");

        yield return new WaitForSecondsRealtime(_messageDisplayDuration);

        if (_flow != null)
            _flow.ReturnToMainMenu();
    }

    private void ApplyLightFactor(float factor)
    {
        if (_lightsToFade == null || _originalLightIntensities == null)
            return;

        for (int i = 0; i < _lightsToFade.Length; i++)
        {
            Light lightSource = _lightsToFade[i];

            // Lights that were disabled when captured keep their intensity untouched.
            if (lightSource == null || !_originalLightEnabledStates[i])
                continue;

            lightSource.intensity = _originalLightIntensities[i] * factor;
        }
    }

    private void DisableRoomLights()
    {
        if (_lightsToFade == null)
            return;

        for (int i = 0; i < _lightsToFade.Length; i++)
        {
            if (_lightsToFade[i] != null)
                _lightsToFade[i].enabled = false;
        }
    }

    private void SetBlackoutAlpha(float alpha)
    {
        if (_blackoutImage == null)
            return;

        Color color = _blackoutImage.color;
        color.a = Mathf.Clamp01(alpha);
        _blackoutImage.color = color;
    }

    private static void SetText(Component target, string value)
    {
        if (target == null)
            return;

        // Looks up a public instance property named text. Targets without a writable string
        // property of that name are silently left alone.
        PropertyInfo property = target.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);

        if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            property.SetValue(target, value);
    }

    private void OnValidate()
    {
        // Repeats the Min attribute's floor for values set from code or older serialized data.
        _flickerDuration = Mathf.Max(0.1f, _flickerDuration);
        _blackoutDuration = Mathf.Max(0.1f, _blackoutDuration);
        _messageDisplayDuration = Mathf.Max(0.1f, _messageDisplayDuration);
    }
}
