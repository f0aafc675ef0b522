// Stand-in for the game engine's scripting API (the engine itself is not rebuilt): objects, components,
// messages (Start, Update, OnGUI, OnEnable, OnDisable, OnDestroy), coroutines and scenes, run frame by frame by
// Host (Host.cs) for the host program in stubs/UnityPlayer or a test. Only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Destruction takes effect at once, so the object is gone within the same Update, where
        /// Unity waits until the end of the frame. A Transform is removed like any other component,
        /// where Unity refuses to destroy one.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component component)
                Host.DestroyComponent(component);
            else if (obj is GameObject gameObject)
                Host.DestroyGameObject(gameObject);
        }

        public static Object Instantiate(Object original)
        {
            return original.Copy();
        }

        /// <summary>
        /// The base Copy is a shallow MemberwiseClone. A copied GameObject keeps the same name and
        /// shares its component list and Transform with the original. It is not added to
        /// Host.objects, so Find never returns it and it gets no messages. Unity's Instantiate
        /// clones every component, adds (Clone) to the name and places the copy in the scene.
        /// </summary>
        internal virtual Object Copy()
        {
            return (Object)MemberwiseClone();
        }

        // As in the engine, a destroyed object compares equal to null and tests false.
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (!destroyed)
                    Host.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string tag { get; set; } = "Untagged";

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Only OnEnable is sent on adding a component. No Awake is ever sent, unlike Unity,
            // which calls Awake and then OnEnable when a component is added.
            if (component is Behaviour behaviour && behaviour.enabled)
                Host.Send(behaviour, "OnEnable");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => !c.destroyed);
        }

        public static GameObject Find(string name)
        {
            return Host.objects.FirstOrDefault(o => !o.destroyed && o.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Host.objects.FirstOrDefault(o => !o.destroyed && o.tag == tag);
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
                return camera == null ? null : camera.GetComponent<Camera>();
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float minDistance { get; set; }

        // Nothing is heard on this host: a played clip is logged.
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("AudioSource plays " + clip.name);
        }
    }

    public static class Resources
    {
        // There is no art or sound: each asset asked for is a blank placeholder carrying its name.
        public static T Load<T>(string path) where T : Object
        {
            string assetName = path.Substring(path.LastIndexOf('/') + 1);
            Object asset = typeof(T) == typeof(AudioClip)
                ? new AudioClip()
                : new Texture2D(Texture2D.PLACEHOLDER_SIZE, Texture2D.PLACEHOLDER_SIZE);
            asset.name = assetName;
            return (T)asset;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waitingOn;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float resumeAt = -1;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    // The game's files import this namespace but use nothing from it.
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // The game's files import this namespace but use nothing from it.
    internal static class NamespaceMarker
    {
    }
}
