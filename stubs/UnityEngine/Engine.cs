// A stand-in for Unity's engine: the frame loop and the scene list, which Unity runs itself and
// the host example drives here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames of 0.02 s and loads the scenes whose builders the host registered.
    /// </summary>
    public static class Engine
    {
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static string scene;
        internal static string next;
        internal static int frame;

        /// <summary>
        /// Takes a built object and its children out of the scene, as a prefab asset.
        /// </summary>
        public static void Prefab(GameObject root)
        {
            objects.Remove(root);
            root.transform.children.ForEach(c => Prefab(c.gameObject));
        }

        public static void Load(string name)
        {
            objects.ToList().ForEach(Remove);
            coroutines.Clear();
            destroys.Clear();
            Physics.touching.Clear();
            NavMeshSurface.baked.Clear();
            scene = name;
            scenes[name]();
            AwakeAll();
        }

        public static void Step()
        {
            frame++;
            // Every frame is one 0.02 s step scaled by timeScale, running FixedUpdate and Update
            // once each; in Unity, Update's deltaTime follows real frame time and FixedUpdate can
            // run several times a frame or none.
            Time.deltaTime = 0.02f * Time.timeScale;
            Time.time += Time.deltaTime;
            AwakeAll();
            foreach (var b in Object.FindObjectsOfType<Behaviour>().Where(b => b.enabled && !b.started))
            {
                b.started = true;
                b.Send("Start");
            }

            Send("FixedUpdate");
            Physics.Step();
            Send("Update");
            coroutines.ToList().ForEach(c => c.Resume());
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(d);
                Remove(d.obj);
            }

            Input.down.Clear();
            if (next != null)
            {
                var name = next;
                next = null;
                Load(name);
            }
        }

        internal static void AwakeAll()
        {
            foreach (var b in Object.FindObjectsOfType<Behaviour>().Where(b => !b.awoken))
            {
                b.awoken = true;
                b.Send("Awake");
                if (b.enabled)
                {
                    b.Send("OnEnable");
                }
            }
        }

        internal static void Report(Object script, string message, Exception e)
        {
            Console.WriteLine($"{script.GetType().Name}.{message}: {e.GetType().Name}: {e.Message}");
        }

        private static void Send(string message)
        {
            foreach (var b in Object.FindObjectsOfType<Behaviour>())
            {
                if (b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.Send(message);
                }
            }
        }

        /// <summary>
        /// No OnDisable or OnDestroy is sent to removed behaviours, unlike Unity, which calls both.
        /// </summary>
        private static void Remove(Object o)
        {
            if (o is GameObject g && g)
            {
                g.transform.children.ToList().ForEach(c => Remove(c.gameObject));
                g.transform.parent?.children.Remove(g.transform);
                g.components.ForEach(c => c.destroyed = true);
                objects.Remove(g);
            }

            o.destroyed = true;
        }
    }
}
