// Stand-in for the Unity engine's built-in components (UnityEngine): camera, light, renderer and
// material, animator, audio, canvas group, and a plain physics of axis-aligned boxes for colliders
// and the character controller. Nothing is drawn or heard: each keeps the state the game sets and
// says what the screen would show of it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The enabled camera on an active object tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.ActiveObjects()
            .Where(gameObject => gameObject.tag == "MainCamera")
            .Select(gameObject => gameObject.GetComponent<Camera>())
            .FirstOrDefault(camera => camera != null && camera.enabled);

        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
    }

    public enum LightType
    {
        Spot
    }

    public enum LightShadows
    {
        None
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float bounceIntensity { get; set; } = 1f;

        internal override string Describe() => "light " + (enabled ? "on " : "off ") + Engine.Format(intensity);
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        public Material(Material source)
        {
            _colors = new Dictionary<string, Color>(source._colors);
        }

        /// <summary>
        /// A property exists once a colour has been set under its name.
        /// </summary>
        public bool HasProperty(string name) => _colors.ContainsKey(name);

        public Color GetColor(string name) => _colors.TryGetValue(name, out Color color) ? color : default;

        public void SetColor(string name, Color value) => _colors[name] = value;

        /// <summary>
        /// Keywords select shader variants, which only a renderer draws.
        /// </summary>
        public void EnableKeyword(string keyword)
        {
        }
    }

    public class Renderer : Component
    {
        private Material _material;

        /// <summary>
        /// The renderer's own material: what is assigned is copied, so no other renderer shares it.
        /// </summary>
        public Material material
        {
            get => _material ??= new Material();
            set => _material = new Material(value);
        }

        /// <summary>
        /// A unit cube under the transform.
        /// </summary>
        public Bounds bounds => Collider.BoxBounds(transform);

        internal override string Describe() =>
            _material != null && _material.HasProperty("_EmissionColor") ? "emission " + _material.GetColor("_EmissionColor") : null;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char character in name)
            {
                hash = (hash ^ character) * 16777619;
            }

            _names[(int)hash] = name;
            return (int)hash;
        }

        public float GetFloat(string name) => _floats.TryGetValue(StringToHash(name), out float value) ? value : 0f;

        /// <summary>
        /// Moves the value toward the target, closing most of the gap over about dampTime seconds.
        /// </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            _floats.TryGetValue(id, out float current);
            _floats[id] = dampTime <= 0f ? value : current + (value - current) * (1f - (float)Math.Exp(-deltaTime / dampTime));
        }

        internal override string Describe() =>
            string.Join(", ", _floats.Select(pair => _names[pair.Key] + " " + Engine.Format(pair.Value)));
    }

    /// <summary>
    /// A named blank placeholder: the stand-in plays no sound.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool ignoreListenerPause { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        internal override string Describe() =>
            "audio " + (clip == null ? "none" : clip.name) + (isPlaying ? " playing" : " stopped") + (loop ? " looping" : string.Empty) +
            " volume " + Engine.Format(volume);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;

        internal override string Describe() => "alpha " + Engine.Format(alpha);
    }

    public enum QueryTriggerInteraction
    {
        Collide
    }

    /// <summary>
    /// A box: the unit cube under the transform.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => BoxBounds(transform);

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        internal static Bounds BoxBounds(Transform transform)
        {
            Vector3 half = transform.lossyScale * 0.5f;
            Vector3 extents = Abs(transform.right * half.x) + Abs(transform.up * half.y) + Abs(transform.forward * half.z);
            return new Bounds(transform.position, extents * 2f);
        }

        private static Vector3 Abs(Vector3 vector) => new Vector3(Math.Abs(vector.x), Math.Abs(vector.y), Math.Abs(vector.z));
    }

    public sealed class BoxCollider : Collider
    {
    }

    /// <summary>
    /// A box 1 wide and 2 high standing on the transform's position, on a floor at y = 0.
    /// </summary>
    public sealed class CharacterController : Collider
    {
        private readonly List<Collider> _touchedTriggers = new List<Collider>();

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public override Bounds bounds => new Bounds(transform.position + Vector3.up, new Vector3(1f, 2f, 1f));

        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            Vector3 end = start + motion;
            isGrounded = end.y <= 0f;
            if (isGrounded)
            {
                end.y = 0f;
            }

            transform.position = end;
            velocity = Time.deltaTime > 0f ? (end - start) / Time.deltaTime : Vector3.zero;
            Physics.EnterTriggers(this, _touchedTriggers);
        }
    }

    public static class Physics
    {
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (Collider collider in Colliders())
            {
                if (count < results.Length &&
                    (layerMask & (1 << collider.gameObject.layer)) != 0 &&
                    (collider.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    results[count++] = collider;
                }
            }

            return count;
        }

        /// <summary>
        /// Sends OnTriggerEnter to the behaviours of each trigger that the mover has started to
        /// overlap since its last move.
        /// </summary>
        internal static void EnterTriggers(CharacterController mover, List<Collider> touched)
        {
            Bounds moverBounds = mover.bounds;
            List<Collider> touching = Colliders().Where(collider => collider.isTrigger && collider.bounds.Intersects(moverBounds)).ToList();
            foreach (Collider trigger in touching.Except(touched).ToList())
            {
                foreach (MonoBehaviour behaviour in trigger.gameObject._components.OfType<MonoBehaviour>().ToList())
                {
                    behaviour.Send("OnTriggerEnter", mover);
                }
            }

            touched.Clear();
            touched.AddRange(touching);
        }

        private static List<Collider> Colliders() => Engine.ActiveObjects().SelectMany(gameObject => gameObject._components.OfType<Collider>()).ToList();
    }
}
