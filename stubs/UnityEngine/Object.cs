// A stand-in for Unity's engine: objects, components, behaviours and transforms, written from the
// scripts' calls so that they run without Unity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of what the engine owns; once destroyed it equals null and is false.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static bool operator ==(Object a, Object b) => a is null || b is null ? !(a ?? b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        internal Object Clone() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.destroys.Add((obj, Time.time + t));
        }

        /// <summary>
        /// Copies the hierarchy of a prefab, or of a component's object, into the scene.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original as GameObject ?? (original as Component).gameObject, map);
            foreach (var c in map.Values.OfType<Component>())
            {
                for (var type = c.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }

                if (c is Renderer r)
                {
                    r.material = new Material { color = r.material.color };
                }
            }

            foreach (var t in map.Values.OfType<Transform>().Where(t => t != copy.transform))
            {
                t.parent.children.Add(t);
            }

            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.AwakeAll();
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            copy.components.Clear();
            map[source] = copy;
            foreach (var c in source.components)
            {
                var clone = (Component)c.Clone();
                map[c] = clone;
                copy.components.Add(clone);
                if (clone is Transform t)
                {
                    copy.transform = t;
                    t.children = new List<Transform>();
                }
            }

            foreach (var child in source.transform.children)
            {
                Copy(child.gameObject, map);
            }

            return copy;
        }

        public static T[] FindObjectsOfType<T>()
        {
            return Engine.objects.Where(o => o && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    /// <summary>
    /// A named object in the scene, holding a transform and components.
    /// </summary>
    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only a flag is set: no OnEnable or OnDisable reaches the object's behaviours, unlike
            // Unity's SetActive.
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Awake and OnEnable wait for the next Engine.AwakeAll, unlike Unity, which runs them
            // inside AddComponent on an active object.
            var c = new T { gameObject = this };
            if (c is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }

            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            // Inactive children are included here, unlike Unity's default, which leaves them out.
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(o => o && o.tag == tag && o.activeInHierarchy).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    /// <summary>
    /// A part of a game object.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public bool CompareTag(string t) => gameObject.tag == t;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>
    /// A component that can be switched off; the engine sends it its messages by name.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                var was = _enabled;
                _enabled = value;
                // Turning a behaviour off sends no OnDisable here, unlike Unity.
                if (value && !was && awoken)
                {
                    Send("OnEnable");
                }
            }
        }

        internal void Send(string message, object arg = null)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Engine.Report(this, message, e.InnerException);
            }
        }
    }

    /// <summary>
    /// The base of the scripts: coroutines and delayed calls.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            c.Resume();
            Engine.coroutines.Add(c);
            return c;
        }

        public void Invoke(string methodName, float time)
        {
            StartCoroutine(Later(methodName, time));
        }

        private IEnumerator Later(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Send(methodName);
        }
    }

    /// <summary>
    /// Position, rotation and scale, relative to the parent; a child follows its parent.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        private Quaternion _localRotation = Quaternion.identity;
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            // Parent scale is ignored here, unlike Unity, where a parent's scale also scales the
            // child's offset.
            get => _parent is null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set
            {
                // An all-zero rotation counts as none.
                value = value.Equals(default(Quaternion)) ? Quaternion.identity : value;
                _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
            }
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                var p = position;
                var r = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public void LookAt(Vector3 point)
        {
            var d = point - position;
            const float deg = 180f / System.MathF.PI;
            rotation = Quaternion.Euler(-System.MathF.Atan2(d.y, System.MathF.Sqrt(d.x * d.x + d.z * d.z)) * deg, System.MathF.Atan2(d.x, d.z) * deg, 0);
        }
    }

    /// <summary>
    /// The transform of a UI element; its anchored position is the x, y of its local position.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    /// <summary>
    /// A running coroutine, resumed once a frame when what it waits for is over.
    /// </summary>
    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        private object _wait;
        private float _until;
        private int _frame = -1;

        internal void Resume()
        {
            // A coroutine ends here only when its owner is destroyed; in Unity, deactivating the
            // owner's game object also stops it.
            done |= !owner;
            if (done || _frame == Engine.frame || _wait is WaitForSeconds && Time.time < _until || _wait is Coroutine c && !c.done)
            {
                return;
            }

            _frame = Engine.frame;
            try
            {
                done = !routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Engine.Report(owner, routine.GetType().Name, e);
                done = true;
            }

            _wait = routine.Current;
            // Counted from when it is yielded.
            _until = Time.time + ((_wait as WaitForSeconds)?.seconds ?? 0f);
        }
    }

    /// <summary>
    /// Yielded by a coroutine to wait that many seconds of game time.
    /// </summary>
    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
