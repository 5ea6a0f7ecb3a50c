// Stand-in for the Unity UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): buttons,
// sliders, images, events and their listeners, the pointer handler interfaces, and a pointer that
// sends enter, exit, down and up to an object's handlers as the event system would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke() => _listeners.ToList().ForEach(listener => listener());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

        public void Invoke(T0 arg0) => _listeners.ToList().ForEach(listener => listener(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        private float _value;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                if (clamped == _value)
                {
                    return;
                }

                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Math.Clamp(input, minValue, maxValue);

        internal override string Describe() => "slider " + Engine.Format(_value);
    }

    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;

        internal override string Describe() => "image alpha " + Engine.Format(color.a);
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }

    /// <summary>
    /// The pointer: the stand-in's own calls, made by the program or a test between frames.
    /// </summary>
    public static class EventSystem
    {
        private static GameObject _hovered;

        /// <summary>
        /// The pointer leaves the object it was on and enters this one.
        /// </summary>
        public static void Hover(GameObject target)
        {
            if (_hovered != null)
            {
                Send<IPointerExitHandler>(_hovered, handler => handler.OnPointerExit(new PointerEventData()));
            }

            _hovered = target;
            Send<IPointerEnterHandler>(target, handler => handler.OnPointerEnter(new PointerEventData()));
        }

        public static void Press(GameObject target) =>
            Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(new PointerEventData()));

        /// <summary>
        /// Pointer up, then the click of an enabled button.
        /// </summary>
        public static void Release(GameObject target)
        {
            Send<IPointerUpHandler>(target, handler => handler.OnPointerUp(new PointerEventData()));
            Button button = target.GetComponent<Button>();
            // This stub fires onClick on any release over a live button, even with no press on it
            // first; Unity's Button clicks only when pointer down and up land on the same object
            // and the button is interactable.
            if (button != null && button._live)
            {
                button.onClick.Invoke();
            }
        }

        private static void Send<T>(GameObject target, Action<T> call)
        {
            // Only the target's own components get the event in this stub; Unity's event system
            // walks up the parents to the first object that has a handler.
            foreach (Component component in target._components.ToList())
            {
                if (component is T handler && component is Behaviour behaviour && behaviour._live)
                {
                    call(handler);
                }
            }
        }
    }
}
