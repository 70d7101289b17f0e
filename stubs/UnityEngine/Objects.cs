// Stand-in for Unity's object model: objects, game objects, components, the transform hierarchy,
// behaviours, coroutines and the attributes that the scripts carry. The messages themselves are sent
// by Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        DontSaveInEditor = 8
    }

    #pragma warning disable CS0660, CS0661
    /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        /// <summary>The first component of type T on an active object in the loaded scenes, or null.</summary>
        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (GameObject gameObject in Engine.objects)
            {
                if (!gameObject.destroyed && gameObject.activeInHierarchy)
                {
                    T found = gameObject.components.OfType<T>().FirstOrDefault();
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>Moves the object's root into the scene that no load unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Unity applies DontDestroyOnLoad only to root objects or to components on them, and
            // otherwise logs a warning and does nothing; this stub instead walks up from a child
            // and moves its whole root.
            GameObject gameObject = target as GameObject ?? ((Component)target).gameObject;
            Transform root = gameObject.transform;
            while (root.parent != null)
                root = root.parent;
            root.gameObject.scene = Engine.keptScene;
        }

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null && !IsAlive(b)) || (b is null && !IsAlive(a));

        public static bool operator !=(Object a, Object b) => !(a == b);
    }
    #pragma warning restore CS0660, CS0661

    public class ScriptableObject : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene;
        private bool active = true;

        public int layer;

        /// <summary>With typeof(RectTransform) among the types, the transform is a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = Engine.activeScene;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type type in components.Where(type => type != typeof(RectTransform)))
                AddComponent(type);
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>The scene of the object's root.</summary>
        internal SceneData Scene => transform.parent == null ? scene : transform.parent.gameObject.Scene;

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
                Engine.ActivationChanged(transform, !wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (Scene.isLoaded && activeInHierarchy)
                Engine.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal bool awoken;
        internal bool started;
        internal bool onEnabled;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        /// <summary>Itself first, then up the parents.</summary>
        public T GetComponentInParent<T>()
        {
            // Inactive objects are not skipped here, whereas Unity's GetComponentInParent without
            // includeInactive returns only components on active game objects.
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        private static void Collect<T>(Transform current, bool includeInactive, List<T> found)
        {
            if (includeInactive || current.gameObject.activeInHierarchy)
                found.AddRange(current.gameObject.components.OfType<T>());
            foreach (Transform child in current.children)
                Collect(child, includeInactive, found);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        private Transform parentTransform;

        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are restored here; with worldPositionStays Unity
            // also adjusts localScale to keep the world scale, which this stub leaves as it was.
            if (worldPositionStays)
                SetPositionAndRotation(worldPosition, worldRotation);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>True for the transform itself, its children and deeper.</summary>
        public bool IsChildOf(Transform ancestor)
        {
            for (Transform current = this; current != null; current = current.parent)
            {
                if (current == ancestor)
                    return true;
            }
            return false;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parent != null)
                point = parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    /// <summary>
    /// Anchors are not laid out: anchoredPosition is the offset of the pivot from the parent's pivot,
    /// and sizeDelta is the size.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                sizeDelta.x = size;
            else
                sizeDelta.y = size;
        }

        /// <summary>The screen rectangle of an overlay canvas element.</summary>
        internal Rect ScreenRect
        {
            get
            {
                Vector3 min = TransformPoint(new Vector2(rect.xMin, rect.yMin));
                Vector3 max = TransformPoint(new Vector2(rect.xMax, rect.yMax));
                return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it sends no OnEnable or OnDisable at that
        /// moment, whereas Unity's enabled property sends them when it changes on an active object.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.Step(coroutine);
            return coroutine;
        }
    }

    /// <summary>A running coroutine: what it waits for, and since which frame and time.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal int frame;
        internal double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        /// <summary>
        /// The value is dropped here; Unity's MinAttribute keeps it in a public min field.
        /// </summary>
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped here; Unity's RangeAttribute keeps them in public min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here; Unity's TooltipAttribute keeps it in a public tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    /// <summary>Lower orders get their messages first.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;

        public int order { get; }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad,
        SubsystemRegistration
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) =>
            this.loadType = loadType;

        public RuntimeInitializeLoadType loadType { get; }
    }
}
