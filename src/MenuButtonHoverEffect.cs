/*
 * Gives a UI element pointer feedback: hovering grows it slightly, pressing shrinks it, and an
 * optional sibling CanvasGroup named StartButtonGlow fades in while the pointer is over it. Each
 * pointer handler only updates the inside and pressed flags, then calls RefreshVisual.
 * RefreshVisual kills the running tweens and starts new ones toward the target for the current
 * flags. The tweens ignore time scale, so they keep playing while the game is paused. OnDisable
 * snaps everything back to rest, so a re-enabled button never resumes mid-animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public sealed class MenuButtonHoverEffect : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    IPointerUpHandler
{
    private const float _hoverScale = 1.025f;
    private const float _pressedScale = 0.985f;
    private const float _duration = 0.18f;

    /// <summary>
    /// Read once in Awake, and every target scale is a multiple of it. A button authored at scale 2
    /// hovers at 2.05, not 1.025.
    /// </summary>
    private Vector3 _baseScale;
    private CanvasGroup _glow;
    private Tween _scaleTween;
    private Tween _glowTween;
    private bool _pointerInside;
    private bool _pressed;

    private void Awake()
    {
        _baseScale = transform.localScale;

        if (transform.parent != null)
        {
            Transform glowTransform = transform.parent.Find("StartButtonGlow");

            if (glowTransform != null)
                _glow = glowTransform.GetComponent<CanvasGroup>();
        }

        if (_glow != null)
        {
            // The glow starts invisible and does not block raycasts, so it never takes the pointer
            // events this button listens for.
            _glow.alpha = 0f;
            _glow.blocksRaycasts = false;
            _glow.interactable = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _pointerInside = true;
        RefreshVisual();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _pointerInside = false;
        // Leaving also clears the press, so dragging off a held button drops it straight back to
        // rest.
        _pressed = false;
        RefreshVisual();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _pressed = true;
        RefreshVisual();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _pressed = false;
        RefreshVisual();
    }

    private void RefreshVisual()
    {
        // Killing first stops an earlier tween from fighting the new one over the same property.
        _scaleTween?.Kill();
        _glowTween?.Kill();

        // Pressed takes priority over hover. Pressed gives 0.985, hover alone gives 1.025, and
        // otherwise the scale is 1.
        float scale = _pressed ? _pressedScale : _pointerInside ? _hoverScale : 1f;

        _scaleTween = transform
            .DOScale(_baseScale * scale, _duration)
            .SetEase(Ease.OutCubic)
            .SetUpdate(true)
            .SetLink(gameObject);

        if (_glow != null)
        {
            // The glow shows only while the pointer is inside: 0.75 on hover and 0.38 while
            // pressed. A press with the pointer outside gives 0.
            float glowAlpha = _pointerInside ? (_pressed ? 0.38f : 0.75f) : 0f;

            _glowTween = _glow
                .DOFade(glowAlpha, _duration)
                .SetEase(Ease.OutSine)
                .SetUpdate(true)
                .SetLink(_glow.gameObject);
        }
    }

    private void OnDisable()
    {
        _scaleTween?.Kill();
        _glowTween?.Kill();
        _pointerInside = false;
        _pressed = false;
        transform.localScale = _baseScale;

        if (_glow != null)
            _glow.alpha = 0f;
    }

    private void OnDestroy()
    {
        _scaleTween?.Kill();
        _glowTween?.Kill();
    }
}
