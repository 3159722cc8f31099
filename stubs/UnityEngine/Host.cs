// Stand-in for Unity's player loop. Unity can't be had here: Host plays the part of the player
// that steps frames, calls the scripts' lifecycle methods by reflection, runs coroutines and
// finishes asynchronous operations. Step, RunSeconds and Build are stand-in-only, for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Func<bool>> operations = new List<Func<bool>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // While a scene or prefab is being built, its scripts are not woken: Unity wakes them once
        // the whole scene is there, as a scene file would be loaded.
        static int buildDepth;
        static readonly List<GameObject> built = new List<GameObject>();

        public const float FrameTime = 1f / 30f;

        /// <summary>Stand-in-only: steps one frame of dt seconds.</summary>
        public static void Step(float dt = FrameTime)
        {
            Time.Advance(dt);
            Input.BeginFrame();

            foreach (var op in operations.ToList())
                if (op())
                    operations.Remove(op);

            foreach (var mb in behaviours.ToList())
            {
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine)
                        StartCoroutine(mb, routine);
                }
            }
            foreach (var mb in behaviours.ToList())
                if (mb.live && mb.started)
                    Call(mb, "Update");

            // The list is copied after every Update call, so a coroutine started during Update
            // that yields null is resumed again in this same frame, where Unity resumes it on the
            // next frame.
            foreach (var co in coroutines.ToList())
            {
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(co);
                else if (co.Ready())
                    Resume(co);
            }
            Input.EndFrame();
        }

        /// <summary>Stand-in-only: steps frames for the given seconds.</summary>
        public static void RunSeconds(float seconds, float dt = FrameTime)
        {
            for (int i = 0, n = Mathf.CeilToInt(seconds / dt - 0.001f); i < n; i++)
                Step(dt);
        }

        /// <summary>Stand-in-only: builds objects as one scene or prefab, then wakes them.</summary>
        public static T Build<T>(Func<T> build)
        {
            buildDepth++;
            T result;
            try
            {
                result = build();
            }
            finally
            {
                buildDepth--;
            }
            if (buildDepth == 0)
            {
                var woken = built.ToList();
                built.Clear();
                foreach (var go in woken)
                    Sync(go);
            }
            return result;
        }

        internal static void Defer(Func<bool> operation) => operations.Add(operation);

        internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed && SceneManagement.SceneManager.IsLoaded(g.scene)).ToList();

        internal static void Created(GameObject go)
        {
            gameObjects.Add(go);
            if (buildDepth > 0)
                built.Add(go);
        }

        internal static void Added(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (buildDepth == 0)
                Sync(mb);
        }

        // Brings every script under go to its state: woken once its object is active, enabled
        // while active and enabled, disabled otherwise.
        internal static void Sync(GameObject go)
        {
            if (buildDepth > 0 && built.Contains(go.transform.root.gameObject))
                return;
            foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                Sync(c);
            foreach (var child in go.transform.children.ToList())
                Sync(child.gameObject);
        }

        internal static void Sync(MonoBehaviour mb)
        {
            if (mb.destroyed || buildDepth > 0 && built.Contains(mb.transform.root.gameObject))
                return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            bool live = active && mb.enabled && !mb.destroyed;
            if (live == mb.live)
                return;
            mb.live = live;
            Call(mb, live ? "OnEnable" : "OnDisable");
        }

        internal static void DestroyGameObject(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
                DestroyGameObject(child.gameObject);
            foreach (var c in go.components.ToList())
                DestroyComponent(c);
            go.transform.parent?.children.RemoveAll(x => ReferenceEquals(x, go.transform));
            go.destroyed = true;
            gameObjects.RemoveAll(x => ReferenceEquals(x, go));
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Call(mb, "OnDisable");
                }
                if (mb.awoken)
                    Call(mb, "OnDestroy");
                behaviours.RemoveAll(x => ReferenceEquals(x, mb));
            }
            c.destroyed = true;
            // Destroyed objects are all equal to null, so they are taken out by reference.
            if (!(c is Transform))
                c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
        }

        static object Call(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                // Unity calls the most derived declaration, whatever its access.
                for (Type t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null)
                return null;
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs a script's exception and goes on with the frame.
                Debug.LogError($"{mb.GetType().Name}.{name}: {e.InnerException}");
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Resume(co);
            if (!co.done)
                coroutines.Add(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError($"Coroutine of {co.owner.GetType().Name}: {e}");
                more = false;
            }
            if (!more)
            {
                co.done = true;
                coroutines.Remove(co);
                return;
            }
            co.Wait(co.routine.Current);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        Func<bool> ready;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Wait(object instruction)
        {
            switch (instruction)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.seconds;
                    ready = () => Time.time >= until;
                    break;
                case CustomYieldInstruction c:
                    ready = () => !c.keepWaiting;
                    break;
                // Any value that is not a WaitForSeconds or CustomYieldInstruction, including a
                // yielded Coroutine or IEnumerator, is ready at the next coroutine pass without
                // waiting for it to finish, whereas Unity waits until a yielded Coroutine or
                // IEnumerator has run to its end.
                default:
                    ready = () => true;
                    break;
            }
        }

        internal bool Ready() => ready();
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.unscaledTime + time;
        }

        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }
}
