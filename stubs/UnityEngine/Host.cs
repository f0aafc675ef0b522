// Stand-in for the engine's player loop (not the engine): the host program registers the scenes the
// game loads by name, feeds input and runs frames. A frame: a pending LoadLevel, then Start for
// components added since the last frame, Update, coroutine steps, OnGUI, each for every enabled
// component in the order it was added. Time runs on a fixed clock of 1/60 s a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const float FRAME_TIME = 1f / 60;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static string pendingLevel;

        public static string LoadedLevel { get; private set; }

        public static bool QuitRequested { get; internal set; }

        // Exceptions thrown by the game's messages and coroutines; the engine logs them and goes on.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        // Removes every object and state left by an earlier run in this process.
        public static void Reset()
        {
            foreach (GameObject gameObject in objects.ToList())
                DestroyGameObject(gameObject);
            objects.Clear();
            coroutines.Clear();
            pendingLevel = null;
            LoadedLevel = null;
            QuitRequested = false;
            Exceptions.Clear();
            Time.frameCount = 0;
            Time.time = 0;
            Input.Set(Vector2.zero, false, false, false);
            GUI.Reset();
            PlayerPrefs.Reload();
        }

        public static void LoadLevel(string name)
        {
            if (!scenes.ContainsKey(name))
                throw new ArgumentException("no scene registered under " + name);
            pendingLevel = name;
        }

        public static void Frame()
        {
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                foreach (GameObject gameObject in objects.ToList())
                    DestroyGameObject(gameObject);
                LoadedLevel = level;
                scenes[level]();
            }
            Time.frameCount++;
            // Time moves forward by exactly FRAME_TIME each frame, whatever the wall clock does.
            // In Unity, Time.time follows the real length of the frames.
            Time.time += FRAME_TIME;
            GUI.BeginFrame();

            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Active(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    // A Start declared as returning IEnumerator is invoked, but the iterator it
                    // returns is dropped, so its body never runs. Unity runs such a Start as a
                    // coroutine.
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Active(behaviour) && behaviour.started)
                    Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (Ready(coroutine))
                    Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            // OnGUI is sent once per frame here. Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            foreach (MonoBehaviour behaviour in objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (Active(behaviour) && behaviour.started)
                    Send(behaviour, "OnGUI");
            }
            GUI.EndFrame();
            Input.EndFrame();
        }

        static bool Active(Behaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled;
        }

        // Calls a message method the component's class or one of its base classes declares, private
        // ones included; the most derived declaration wins.
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            MethodInfo method;
            if (!messages.TryGetValue((type, message), out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null)
                return;
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.Log(e.ToString());
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static bool Ready(Coroutine coroutine)
        {
            if (coroutine.done)
                return false;
            if (coroutine.owner.destroyed)
            {
                coroutine.done = true;
                return false;
            }
            switch (coroutine.waitingOn)
            {
                case WaitForSeconds wait:
                    return Time.time >= wait.resumeAt;
                case WWW www:
                    return www.isDone;
                case Coroutine inner:
                    return inner.done;
                default:
                    return true;
            }
        }

        static void Step(Coroutine coroutine)
        {
            coroutine.waitingOn = null;
            while (coroutine.stack.Count > 0)
            {
                IEnumerator routine = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    coroutine.done = true;
                    return;
                }
                if (!more)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                object yielded = routine.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds wait)
                    wait.resumeAt = Time.time + wait.seconds;
                coroutine.waitingOn = yielded;
                return;
            }
            coroutine.done = true;
        }

        internal static void DestroyComponent(Component component)
        {
            if (component.destroyed)
                return;
            if (component is Behaviour behaviour && behaviour.enabled)
                Send(behaviour, "OnDisable");
            if (component is MonoBehaviour)
                Send(component, "OnDestroy");
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        internal static void DestroyGameObject(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToList())
                DestroyComponent(component);
            gameObject.destroyed = true;
            objects.Remove(gameObject);
        }
    }
}
