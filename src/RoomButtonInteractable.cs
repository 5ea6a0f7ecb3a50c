/*
 * Animates a pressable button and hands the press to GameFlowController. While the button can be
 * pressed, its scale and material emission pulse in a looping yoyo, faster and brighter when the
 * player is near. A press plays a one-shot squash-and-rebound sequence and flashes the emission.
 * Awake captures the base scale and a per-renderer material before Start builds the first pulse,
 * and SetPlayerNearby rebuilds the pulse only when nearness or pressability changes.
 * _hasBeenPressed latches in Interact, after which no pulse is built again. OnDisable and
 * OnDestroy kill every tween, and OnDestroy also destroys the material copy.
 */
using DG.Tweening;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class RoomButtonInteractable : MonoBehaviour, IInteractable
{
    private const string _emissionColorProperty = "_EmissionColor";
    /// <summary>
    /// Unity's built-in shaders render emission only with this keyword enabled, so Awake enables it
    /// before setting any colour.
    /// </summary>
    private const string _emissionKeyword = "_EMISSION";
    /// <summary>
    /// These multiply _baseScale, and the yoyo returns to the base each cycle. With a base of
    /// (1,1,1), the idle pulse swings between 1 and 1.035 and the nearby pulse between 1 and 1.055.
    /// </summary>
    private const float _idleScaleMultiplier = 1.035f;
    private const float _nearbyScaleMultiplier = 1.055f;
    /// <summary>
    /// Each duration covers one half-cycle, so a full out-and-back pulse takes twice as long. The
    /// emission tween reuses the same duration to keep the glow in step with the scale.
    /// </summary>
    private const float _idlePulseDuration = 0.95f;
    private const float _nearbyPulseDuration = 0.55f;
    /// <summary>
    /// These scale _baseEmissionColor: the nearby glow swings 0.30–0.80 against the idle 0.12–0.25,
    /// and a press tweens to 1.5, brighter than either.
    /// </summary>
    private const float _idleEmissionLow = 0.12f;
    private const float _idleEmissionHigh = 0.25f;
    private const float _nearbyEmissionLow = 0.30f;
    private const float _nearbyEmissionHigh = 0.80f;
    private const float _pressedEmissionMultiplier = 1.5f;

    [SerializeField]
    private GameFlowController _gameFlowController;

    /// <summary>
    /// OnDisable treats Vector3.zero as a scale that was never captured.
    /// </summary>
    private Vector3 _baseScale;
    /// <summary>
    /// Renderer.material returns a copy owned by this button, so emission changes don't reach other
    /// objects; OnDestroy frees it.
    /// </summary>
    private Material _buttonMaterial;
    private Color _baseEmissionColor;
    /// <summary>
    /// Set only when the material has the emission property, and every emission write is gated on
    /// it.
    /// </summary>
    private bool _supportsEmission;
    private bool _isPlayerNearby;
    private bool _hasBeenPressed;
    /// <summary>
    /// SetPlayerNearby reads whether this tween is active to tell whether a pulse is currently
    /// running.
    /// </summary>
    private Tween _idleScaleTween;
    private Tween _emissionTween;
    private Sequence _pressSequence;

    public bool CanInteract
    {
        // Becomes false for good after a press, and is false whenever no controller is assigned.
        get { return !_hasBeenPressed && _gameFlowController != null && _gameFlowController.CanPressButton; }
    }

    private void Awake()
    {
        _baseScale = transform.localScale;

        var objectRenderer = GetComponent<Renderer>();

        // Without a renderer, _supportsEmission stays false and only the scale animates.
        if (objectRenderer == null)
        {
            return;
        }

        _buttonMaterial = objectRenderer.material;

        if (!_buttonMaterial.HasProperty(_emissionColorProperty))
        {
            return;
        }

        _supportsEmission = true;
        _baseEmissionColor = _buttonMaterial.GetColor(_emissionColorProperty);

        // A near-black emission (brightest channel below 0.01) stays dark at any multiplier, so a
        // red default replaces it.
        if (_baseEmissionColor.maxColorComponent < 0.01f)
        {
            _baseEmissionColor = new Color(1f, 0.025f, 0.025f, 1f);
        }

        _buttonMaterial.EnableKeyword(_emissionKeyword);
        _buttonMaterial.SetColor(_emissionColorProperty, GetEmissionColor(_idleEmissionLow));
    }

    private void Start()
    {
        RefreshIdleAnimation();
    }

    public void SetPlayerNearby(bool nearby)
    {
        // The prompt calls this every frame. Returning on an unchanged state keeps the looping
        // tweens from restarting each frame; a pulse that no longer matches CanInteract is
        // started or stopped.
        if (_hasBeenPressed || (_isPlayerNearby == nearby && CanInteract == _idleScaleTween.IsActive()))
        {
            return;
        }

        _isPlayerNearby = nearby;
        RefreshIdleAnimation();
    }

    public void Interact(GameObject interactor)
    {
        if (!CanInteract)
        {
            return;
        }

        // Latching before the tweens are killed stops SetPlayerNearby and RefreshIdleAnimation
        // from restarting the pulse.
        _hasBeenPressed = true;
        _isPlayerNearby = false;
        _idleScaleTween?.Kill();
        _emissionTween?.Kill();
        _pressSequence?.Kill();

        // The sequence squashes Y to 68% in 0.09s, overshoots to 1.055× base in 0.16s, then
        // settles to base in 0.12s, 0.37s in all.
        _pressSequence = DOTween.Sequence();
        _pressSequence.Append(
            transform.DOScale(Vector3.Scale(_baseScale, new Vector3(1f, 0.68f, 1f)), 0.09f)
                .SetEase(Ease.InQuad));
        _pressSequence.Append(
            transform.DOScale(_baseScale * _nearbyScaleMultiplier, 0.16f)
                .SetEase(Ease.OutBack));
        _pressSequence.Append(
            transform.DOScale(_baseScale, 0.12f)
                .SetEase(Ease.OutSine));
        _pressSequence.SetLink(gameObject, LinkBehaviour.KillOnDestroy);

        if (_supportsEmission && _buttonMaterial != null)
        {
            // The getter reads the live colour, so the flash starts wherever the killed pulse
            // stopped. With no loops, the glow stays at 1.5× afterwards.
            _emissionTween = DOTween.To(
                    () => _buttonMaterial.GetColor(_emissionColorProperty),
                    color => _buttonMaterial.SetColor(_emissionColorProperty, color),
                    GetEmissionColor(_pressedEmissionMultiplier),
                    0.16f)
                .SetEase(Ease.OutQuad)
                .SetLink(gameObject, LinkBehaviour.KillOnDestroy);
        }

        _gameFlowController.PressButton();
    }

    private void RefreshIdleAnimation()
    {
        if (_hasBeenPressed)
        {
            return;
        }

        // Killing first keeps at most one scale tween and one emission tween alive. Resetting
        // localScale starts the new pulse from the base rather than mid-swing.
        _idleScaleTween?.Kill();
        _emissionTween?.Kill();
        transform.localScale = _baseScale;

        // An unpressable button keeps still.
        if (!CanInteract)
        {
            return;
        }

        var scaleMultiplier = _isPlayerNearby ? _nearbyScaleMultiplier : _idleScaleMultiplier;
        var scaleDuration = _isPlayerNearby ? _nearbyPulseDuration : _idlePulseDuration;
        _idleScaleTween = transform.DOScale(_baseScale * scaleMultiplier, scaleDuration)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy);

        if (!_supportsEmission || _buttonMaterial == null)
        {
            return;
        }

        var lowMultiplier = _isPlayerNearby ? _nearbyEmissionLow : _idleEmissionLow;
        var highMultiplier = _isPlayerNearby ? _nearbyEmissionHigh : _idleEmissionHigh;

        // Snapping to the low level first makes the glow swing between the two levels, not from
        // wherever the previous tween stopped.
        _buttonMaterial.SetColor(_emissionColorProperty, GetEmissionColor(lowMultiplier));
        _emissionTween = DOTween.To(
                () => _buttonMaterial.GetColor(_emissionColorProperty),
                color => _buttonMaterial.SetColor(_emissionColorProperty, color),
                GetEmissionColor(highMultiplier),
                scaleDuration)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy);
    }

    private Color GetEmissionColor(float multiplier)
    {
        // Multiplying a Color also scales alpha, so alpha is restored. For example, (1, 0.025,
        // 0.025, 1) × 0.8 gives (0.8, 0.02, 0.02, 0.8), and alpha goes back to 1.
        var color = _baseEmissionColor * multiplier;
        color.a = _baseEmissionColor.a;
        return color;
    }

    private void OnDisable()
    {
        _idleScaleTween?.Kill();
        _emissionTween?.Kill();
        _pressSequence?.Kill();

        if (_baseScale != Vector3.zero)
        {
            transform.localScale = _baseScale;
        }

        // Emission is restored to its base level, not the idle-low level Awake set.
        if (_supportsEmission && _buttonMaterial != null)
        {
            _buttonMaterial.SetColor(_emissionColorProperty, _baseEmissionColor);
        }
    }

    private void OnDestroy()
    {
        _idleScaleTween?.Kill();
        _emissionTween?.Kill();
        _pressSequence?.Kill();

        if (_buttonMaterial != null)
        {
            // A material copy made through Renderer.material isn't freed with the renderer, so it
            // is destroyed here.
            Destroy(_buttonMaterial);
        }
    }
}
