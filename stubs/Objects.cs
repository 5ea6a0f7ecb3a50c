// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// behaviours and their messages, transforms, coroutines and the attributes that scripts carry.
// The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// As in the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!IsAlive(a) && !IsAlive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object target) => Engine.Destroy(target);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? ((Component)target).gameObject;
            gameObject.transform.root.gameObject._persistent = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object =>
            Engine.ActiveObjects().SelectMany(gameObject => gameObject._components).OfType<T>().FirstOrDefault();

        private static bool IsAlive(Object target) => !ReferenceEquals(target, null) && !target._destroyed;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _persistent;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only an exact match on the whole name is found here; Unity also accepts a path such as
        /// "Parent/Child".
        /// </summary>
        public static GameObject Find(string name) => Engine.ActiveObjects().FirstOrDefault(gameObject => gameObject.name == name);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            _activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// DisallowMultipleComponent is never checked in this stub, so a second component of a type
        /// that carries it is still added; Unity refuses it.
        /// </summary>
        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!_components.Any(required.Type.IsInstanceOfType))
                {
                    AddComponent(required.Type);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Refresh(this);
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        /// <summary>
        /// Components on inactive ancestors are collected here too; Unity's parameterless call
        /// skips inactive game objects.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform current = transform; current != null; current = current.parent)
            {
                found.AddRange(current.gameObject._components.OfType<T>());
            }

            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => FindInChildren<T>(transform);

        /// <summary>
        /// What the screen shows of this component, or null; see Engine.Describe.
        /// </summary>
        internal virtual string Describe() => null;

        private static T FindInChildren<T>(Transform current)
        {
            if (!current.gameObject.activeInHierarchy)
            {
                return default;
            }

            T found = current.GetComponent<T>();
            foreach (Transform child in current._children)
            {
                if (found != null)
                {
                    break;
                }

                found = FindInChildren<T>(child);
            }

            return found;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// True between OnEnable and OnDisable: enabled on an active object.
        /// </summary>
        internal bool _live;
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                Engine.Refresh(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine._stopped = true;

        /// <summary>
        /// Calls a message such as Update by name, private or public, as the engine does; an
        /// exception is logged and the frame goes on.
        /// </summary>
        internal void Send(string message, object argument = null)
        {
            Type type = GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _messages[(type, message)] = method;
            }

            try
            {
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException exception)
            {
                Console.WriteLine("Exception: " + exception.InnerException);
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Transform _parent;

        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform root => _parent == null ? this : _parent.root;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        /// <summary>
        /// Setting the parent keeps the world position and rotation, as the engine does.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            // Only world position and rotation are kept when the parent changes; localScale is
            // left as it was, so the world scale changes under a scaled parent, while Unity also
            // adjusts the local scale to keep the world scale.
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Detach();
                _parent = value;
                value?._children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
                Engine.Refresh(gameObject);
            }
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set
            {
                _localPosition = _parent == null
                    ? value
                    : Vector3.Scale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), Inverse(_parent.lossyScale));
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>
        /// Only a direct child with exactly this name is found here; Unity also accepts a path such
        /// as "Child/Grandchild".
        /// </summary>
        public Transform Find(string name) => _children.FirstOrDefault(child => child.name == name);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal void Detach() => _parent?._children.Remove(this);

        private Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        private static Vector3 Inverse(Vector3 scale) => new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        internal int _resumeFrame;
        internal float _resumeTime;
        internal bool _stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routines.Push(routine);
        }

        /// <summary>
        /// Runs to the next yield: null waits a frame, WaitForSecondsRealtime waits unscaled time,
        /// and a nested IEnumerator runs at once. Returns false once the routine has ended.
        /// </summary>
        internal bool MoveNext()
        {
            while (_routines.Count > 0 && !_stopped)
            {
                IEnumerator routine = _routines.Peek();
                try
                {
                    if (!routine.MoveNext())
                    {
                        _routines.Pop();
                        continue;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception: " + exception);
                    return false;
                }

                if (routine.Current is IEnumerator nested)
                {
                    _routines.Push(nested);
                    continue;
                }

                // Any value yielded here other than WaitForSecondsRealtime, including a Coroutine,
                // waits just one frame; in Unity, yielding a Coroutine waits until that coroutine
                // ends.
                _resumeFrame = Time.frameCount + 1;
                _resumeTime = routine.Current is WaitForSecondsRealtime wait ? Time.unscaledTime + wait.waitTime : 0f;
                return true;
            }

            return false;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            Type = requiredComponent;
        }

        internal Type Type { get; }
    }

    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }
}
