// Stand-in for DOTween (DG.Tweening): tweens of a transform's scale, a canvas group's alpha and a
// colour, sequences, the eases that the game names, yoyo loops, unscaled updates and links that
// kill a tween with its object. Values are interpolated every frame of the engine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        InQuad,
        OutCubic,
        OutSine,
        InOutSine,
        OutBack
    }

    public enum LoopType
    {
        Yoyo
    }

    public enum LinkBehaviour
    {
        KillOnDestroy
    }

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal readonly float _duration;
        internal Ease _ease = Ease.OutQuad;
        internal bool _unscaled;
        internal bool _yoyoForever;
        internal GameObject _link;
        internal float _elapsed;
        internal bool _killed;

        protected Tween(float duration)
        {
            _duration = duration;
        }

        public void Kill() => _killed = true;

        /// <summary>
        /// Moves the tween on by deltaTime; returns true once it has completed.
        /// </summary>
        internal bool Advance(float deltaTime)
        {
            _elapsed += deltaTime;
            return Evaluate();
        }

        /// <summary>
        /// Applies the value at the elapsed time; returns true once the tween has completed.
        /// </summary>
        internal abstract bool Evaluate();

        internal float Eased(float t)
        {
            float inverse = 1f - t;
            switch (_ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutCubic:
                    return 1f - inverse * inverse * inverse;
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2.0);
                case Ease.InOutSine:
                    return (float)(1.0 - Math.Cos(t * Math.PI)) / 2f;
                case Ease.OutBack:
                    const float overshoot = 1.70158f;
                    return 1f + (overshoot + 1f) * -inverse * inverse * inverse + overshoot * inverse * inverse;
                default:
                    return 1f - inverse * inverse;
            }
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly Action _capture;
        private readonly Action<float> _apply;
        private bool _started;

        /// <summary>
        /// capture reads the start value when the tween begins; apply sets the value at an eased
        /// position between start (0) and end (1).
        /// </summary>
        internal Tweener(float duration, Action capture, Action<float> apply) : base(duration)
        {
            _capture = capture;
            _apply = apply;
        }

        internal override bool Evaluate()
        {
            if (!_started)
            {
                _started = true;
                _capture();
            }

            if (_yoyoForever && _duration > 0f)
            {
                int cycle = (int)(_elapsed / _duration);
                float position = _elapsed / _duration - cycle;
                _apply(Eased(cycle % 2 == 0 ? position : 1f - position));
                return false;
            }

            bool complete = _elapsed >= _duration;
            _apply(complete ? 1f : Eased(_elapsed / _duration));
            return complete;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _parts = new List<Tween>();
        private int _current;
        private float _currentStart;

        internal Sequence() : base(0f)
        {
        }

        public Sequence Append(Tween tween)
        {
            DOTween.Remove(tween);
            _parts.Add(tween);
            return this;
        }

        internal override bool Evaluate()
        {
            while (_current < _parts.Count)
            {
                Tween part = _parts[_current];
                part._elapsed = Math.Min(_elapsed - _currentStart, part._duration);
                if (!part.Evaluate())
                {
                    return false;
                }

                _currentStart += part._duration;
                _current++;
            }

            return true;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color start = default;
            return Add(new Tweener(duration, () => start = getter(), t => setter(start + (endValue - start) * t)));
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => _tweens.Remove(tween);

        internal static bool Contains(Tween tween) => _tweens.Contains(tween);

        internal static void Clear() => _tweens.Clear();

        /// <summary>
        /// Called by the engine stand-in once a frame, after Update.
        /// </summary>
        internal static void Step()
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                bool linkDestroyed = !ReferenceEquals(tween._link, null) && tween._link == null;
                if (tween._killed || linkDestroyed ||
                    tween.Advance(tween._unscaled ? Time.unscaledDeltaTime : Time.deltaTime))
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// False for no tween, and for one that was killed or has completed.
        /// </summary>
        public static bool IsActive(this Tween tween) => tween != null && !tween._killed && DOTween.Contains(tween);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default;
            return DOTween.Add(new Tweener(duration, () => start = target.localScale, t => target.localScale = start + (endValue - start) * t));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(new Tweener(duration, () => start = target.alpha, t => target.alpha = start + (endValue - start) * t));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween._ease = ease;
            return tween;
        }

        /// <summary>
        /// True runs the tween on unscaled time, so it goes on at time scale 0.
        /// </summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween._unscaled = isIndependentUpdate;
            return tween;
        }

        public static T SetLink<T>(this T tween, GameObject gameObject) where T : Tween => tween.SetLink(gameObject, LinkBehaviour.KillOnDestroy);

        public static T SetLink<T>(this T tween, GameObject gameObject, LinkBehaviour behaviour) where T : Tween
        {
            tween._link = gameObject;
            return tween;
        }

        /// <summary>
        /// Loops of -1 with LoopType.Yoyo: back and forth for as long as the tween lives.
        /// </summary>
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween._yoyoForever = loops < 0;
            return tween;
        }
    }
}
