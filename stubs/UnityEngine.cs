// Stand-in for the Unity engine (UnityEngine, the namespaces the plug-in takes from it, and TextMeshPro's label),
// not the engine itself: live GameObjects with their components, one frame step that calls FixedUpdate, Update and
// LateUpdate on them, blank placeholder assets, and the few engine types that the plug-in and its host use.
// Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    /// <summary>
    /// Imitates a small part of Unity: each GameObject keeps its Transform as its first component
    /// and joins a live list unless it is a placeholder asset. Engine.Step calls FixedUpdate,
    /// Update and LateUpdate by reflection on the live list's enabled behaviours. Assets come back
    /// as blank named objects cached by path.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }
        internal bool m_destroyed;
        private static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

        // As in Unity, an object counts as null once it is destroyed.
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.m_destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Unlike Unity, the rotation is ignored, children are not copied, and each component is a
        /// shallow MemberwiseClone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.m_components.Skip(1))
            {
                Component clone = (Component)component.MemberwiseClone();
                copy.Attach(clone);
                Engine.Call(clone, "Awake");
            }
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here, while Unity delays it until after the current Update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }

            obj.m_destroyed = true;
            if (obj is GameObject gameObject)
            {
                GameObject.s_live.Remove(gameObject);
                gameObject.transform.SetParent(null, true);
                foreach (Transform child in gameObject.transform.m_children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.m_components.ForEach(component => component.m_destroyed = true);
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
            }
        }

        /// <summary>
        /// This takes only a GameObject, so a Component throws here, while Unity keeps the
        /// component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).m_keepOnLoad = true;

        public static T[] FindObjectsOfType<T>() where T : Object => GameObject.s_live.SelectMany(go => go.m_components).OfType<T>().ToArray();

        // A blank asset for a path, made on first load and named after the path's last part; a GameObject asset
        // carries the named components and, like any asset, is not in the scene until it is instantiated.
        internal static Object Placeholder(Type type, string path, params string[] componentNames)
        {
            if (!s_placeholders.TryGetValue(path, out Object asset))
            {
                asset = type == typeof(GameObject) ? new GameObject(null, false) : (Object)Activator.CreateInstance(type);
                asset.name = Path.GetFileNameWithoutExtension(path);
                foreach (string componentName in componentNames)
                {
                    Type componentType = typeof(Object).Assembly.GetTypes().First(t => t.Name == componentName);
                    ((GameObject)asset).Attach((Component)Activator.CreateInstance(componentType));
                }
                s_placeholders[path] = asset;
            }
            return asset;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_keepOnLoad;
        public int layer;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Attach(new Transform());
            if (inScene)
            {
                s_live.Add(this);
            }
        }

        public Transform transform => (Transform)m_components[0];

        internal void Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
        }

        // As in Unity, adding a component runs its Awake.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored, as nothing here can be inactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_components.OfType<T>().Concat(transform.m_children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward = new Vector3(0f, 0f, 1f);
        internal readonly List<Transform> m_children = new List<Transform>();
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored and positions are not relative to the parent, so moving a
        /// parent leaves its children in place, unlike Unity.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPaused { get; private set; }
        public void Pause() => isPaused = true;
        public void Play() => isPaused = false;
    }

    // The asset bundle is a text file: one asset a line, its name, then the components its prefab carries.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, string[]> m_assets = new Dictionary<string, string[]>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0)
                    {
                        bundle.m_assets[words[0]] = words.Skip(1).ToArray();
                    }
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return m_assets.TryGetValue(name, out string[] componentNames) ? Placeholder(typeof(T), name, componentNames) as T : null;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        public override string ToString() => "(" + x.ToString("0.##") + ", " + y.ToString("0.##") + ", " + z.ToString("0.##") + ")";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 0.02f;

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }
    }

    public static class Physics
    {
        // The colliders of the scene within radius of position, on the layers of layerMask.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            // This measures only each collider's transform position, not its shape or bounds as
            // Unity does.
            return Object.FindObjectsOfType<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.transform.position, position) <= radius).ToArray();
        }
    }

    // The engine's loop: the host steps it one frame at a time.
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Each message runs once per step and Start is never called, whereas Unity calls Start
        /// before the first Update and may run FixedUpdate several times or not at all in a frame.
        /// </summary>
        public static void Step(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    if (behaviour && behaviour.enabled)
                    {
                        Call(behaviour, message);
                    }
                }
            }
        }

        internal static void Call(Component component, string message)
        {
            Type type = component.GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = s_messages[(type, message)] = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            method?.Invoke(component, null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // There are no scene files here: loading a scene clears the old scene's objects.
        public static void LoadScene(string sceneName)
        {
            // Objects go at once, while Unity's LoadScene completes in the next frame.
            foreach (GameObject gameObject in GameObject.s_live.Where(go => !go.m_keepOnLoad && !go.transform.parent).ToArray())
            {
                Object.Destroy(gameObject);
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            // The handle is complete at once, and any key yields a blank asset instead of failing.
            return new AsyncOperationHandle<T>(Object.Placeholder(typeof(T), key.ToString()) as T);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T m_result;
        public AsyncOperationHandle(T result) => m_result = result;
        public T WaitForCompletion() => m_result;
    }
}

namespace UnityEngine.Networking
{
    // Imported by the plug-in; nothing is taken from it.
    public static class NetworkServer
    {
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public void OnGlobalVolumesDirty()
        {
        }

        public void OnVolumeSettingsChanged()
        {
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile = new PostProcessProfile();

        public static void DispatchVolumeSettingsChangedEvent()
        {
            foreach (PostProcessLayer layer in FindObjectsOfType<PostProcessLayer>())
            {
                layer.OnVolumeSettingsChanged();
            }
        }
    }

    // A profile holds one settings object of each kind, made when it is first asked for.
    public class PostProcessProfile : ScriptableObject
    {
        private readonly List<PostProcessEffectSettings> m_settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings, new()
        {
            T setting = m_settings.OfType<T>().FirstOrDefault();
            if (setting == null)
            {
                m_settings.Add(setting = new T());
            }
            return setting;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    public class FloatParameter
    {
        public float value;
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter hueShift = new FloatParameter(), saturation = new FloatParameter();
    }

    public sealed class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
