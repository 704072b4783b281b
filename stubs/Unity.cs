// Stand-in for the Unity engine (UnityEngine): the members the plugin, the start and the tests use.
// Nothing is rendered or simulated and there are no frames: Instantiate places a clone in a plain
// scene list, Destroy takes it out, and a coroutine runs through at once.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // The roots that Instantiate placed and Destroy has not removed; a prefab made with
        // new GameObject is not in the scene, as in the engine.
        private static readonly List<GameObject> Scene = new List<GameObject>();

        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            // Awake is not called on the clone's behaviours here, while Unity's Instantiate calls
            // it on the new object's scripts.
            GameObject clone = original.Clone();
            clone.name = original.name + "(Clone)";
            Scene.Add(clone);
            return clone;
        }

        /// <summary>
        /// The object leaves the scene list and its behaviours get OnDestroy at once; Unity defers
        /// destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Scene.Remove(obj);
            foreach (MonoBehaviour behaviour in obj.GetComponentsInChildren<MonoBehaviour>(true))
            {
                behaviour.SendMessage("OnDestroy");
            }
        }

        public static T[] FindObjectsOfType<T>()
        {
            return Scene.SelectMany(root => root.GetComponentsInChildren<T>(true)).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            (component as MonoBehaviour)?.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        // Every object here is active, so includeInactive changes nothing.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(true)))
                .ToArray();
        }

        // Copies every component but the transform field by field, then the children likewise.
        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name);
            foreach (Component component in _components.Where(c => !(c is Transform)))
            {
                copy.Attach(component.Copy());
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone().transform.SetParent(copy.transform);
            }
            return copy;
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

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Copy()
        {
            // MemberwiseClone copies shallowly, so reference fields, such as a Gradient held in a
            // start colour or a behaviour's EffectList, stay shared between prefab and clone;
            // Unity's Instantiate gives the clone its own copy of serialized data.
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent)
        {
            // The child is added to the new parent without leaving any earlier one and keeps no
            // link back; Unity's SetParent moves it.
            parent.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }

        // The engine calls Awake and OnDestroy by name, private or not.
        internal void SendMessage(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }
    }

    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }

    public class Collider : Component
    {
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public class Light : Behaviour
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public enum ParticleSystemRenderMode { Billboard, Stretch, Mesh }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public enum GradientMode { Blend, Fixed }

    public enum ColorSpace { Uninitialized = -1, Gamma, Linear }

    public class Gradient
    {
        private GradientColorKey[] _colorKeys = new GradientColorKey[0];
        private GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[0];

        public GradientMode mode { get; set; }
        public ColorSpace colorSpace { get; set; }

        // Both hand out copies, as the engine does, so editing one leaves the gradient alone.
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])_colorKeys.Clone(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colorKeys = (GradientColorKey[])colorKeys.Clone();
            _alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public class ParticleSystem : Component
    {
        private MinMaxGradient _startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        private MinMaxCurve _startSize = new MinMaxCurve(1f);
        private MinMaxCurve _startSizeX = new MinMaxCurve(1f);
        private MinMaxCurve _startSizeY = new MinMaxCurve(1f);
        private MinMaxCurve _startSizeZ = new MinMaxCurve(1f);
        private bool _startSize3D;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        // Nothing plays or emits here: no frames run.
        public bool isPlaying
        {
            get { return false; }
        }

        public int particleCount
        {
            get { return 0; }
        }

        // A handle on its system: every setter writes straight through to it.
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
            public MinMaxCurve startSize { get => _system._startSize; set => _system._startSize = value; }
            public MinMaxCurve startSizeX { get => _system._startSizeX; set => _system._startSizeX = value; }
            public MinMaxCurve startSizeY { get => _system._startSizeY; set => _system._startSizeY = value; }
            public MinMaxCurve startSizeZ { get => _system._startSizeZ; set => _system._startSizeZ = value; }
            public bool startSize3D { get => _system._startSize3D; set => _system._startSize3D = value; }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max) : this()
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                gradientMin = min;
                gradientMax = max;
            }

            // The single colour and gradient are the max side, as in the engine.
            public Color color => colorMax;
            public Gradient gradient => gradientMax;
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;

            public MinMaxCurve(float constant) : this()
            {
                constantMax = constant;
            }
        }
    }
}
