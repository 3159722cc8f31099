// Stand-in for Unity's engine services that the scripts call: time, input, screen, application,
// debug log, rendering data (Material, Renderer, Sprite), canvas groups, curves, the camera and
// physics raycasts against box colliders, and the inspector attributes. Members marked
// stand-in-only are for the host, which plays the device and the player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
            unscaledTime += dt;
        }

        internal static void LevelLoaded() => timeSinceLevelLoad = 0f;
    }

    public enum KeyCode
    {
        Return, Space
    }

    /// <summary>
    /// A press queued by the host is seen for exactly one frame, the next one stepped.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<object> queued = new HashSet<object>(), current = new HashSet<object>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => current.Contains(key);
        public static bool GetMouseButtonDown(int button) => current.Contains(("down", button));
        public static bool GetMouseButtonUp(int button) => current.Contains(("up", button));

        /// <summary>Stand-in-only: a key pressed in the next frame.</summary>
        public static void PressKey(KeyCode key) => queued.Add(key);

        /// <summary>Stand-in-only: a mouse button going down in the next frame.</summary>
        public static void PressMouseButton(int button) => queued.Add(("down", button));

        /// <summary>Stand-in-only: a mouse button going up in the next frame.</summary>
        public static void ReleaseMouseButton(int button) => queued.Add(("up", button));

        internal static void BeginFrame()
        {
            current.UnionWith(queued);
            queued.Clear();
        }

        internal static void EndFrame() => current.Clear();
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen, FullScreenWindow, Windowed
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        /// <summary>What the display offers, smallest first.</summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>
        /// Width, height and mode change at once here, whereas in Unity the switch happens only
        /// when the current frame is finished, so Screen.width still reads the old value until
        /// then.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Application
    {
        /// <summary>The host may point it at another folder (stand-in-only setter).</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "TelvelorGame");

        public static event Action quitting;

        /// <summary>
        /// Only logs and raises quitting, and the program keeps running, whereas a Unity player
        /// shuts down after quitting is raised.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
    }

    public class Sprite : Object
    {
        /// <summary>Stand-in-only: a blank placeholder picture with a name.</summary>
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>Stand-in-only: a material made by the host.</summary>
        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
    }

    public class Renderer : Component
    {
        Material m_material;
        bool ownCopy;

        public Material sharedMaterial { get => m_material; set => m_material = value; }

        /// <summary>The first read gives this renderer a copy of its own, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!ownCopy && m_material != null)
                {
                    m_material = new Material(m_material);
                    ownCopy = true;
                }
                return m_material;
            }
            set
            {
                m_material = value;
                ownCopy = true;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Evaluated linearly between keys and held before the first and after the last.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    /// <summary>
    /// The host's camera looks straight down the y axis; a screen pixel is a hundredth of a world
    /// unit, measured from the camera's position.
    /// </summary>
    public class Camera : Behaviour
    {
        public const float PixelsPerUnit = 100f;

        /// <summary>
        /// Any enabled camera on an active object qualifies, the first one found; Unity's
        /// Camera.main returns the first enabled camera tagged MainCamera and ignores untagged
        /// ones.
        /// </summary>
        public static Camera main => Host.AllGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + pos.x / PixelsPerUnit, p.y, p.z + pos.y / PixelsPerUnit), new Vector3(0, -1, 0));
        }
    }

    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>Nearest box collider on a layer of the mask that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (var go in Host.AllGameObjects())
            {
                var box = go.GetComponent<BoxCollider>();
                if (box == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                    continue;
                // The box stays axis-aligned and is sized by the object's localScale only, so
                // rotation and parent scale are ignored, unlike Unity, which uses the collider's
                // world orientation and scale.
                Vector3 c = go.transform.position + box.center;
                Vector3 s = go.transform.localScale;
                Vector3 half = new Vector3(box.size.x * s.x, box.size.y * s.y, box.size.z * s.z) * 0.5f;
                if (Enter(ray, c - half, c + half, out float distance) && distance <= maxDistance && distance < best)
                {
                    best = distance;
                    // Only the point is filled, whereas Unity also sets the distance, normal and
                    // collider on the hit.
                    hitInfo.point = ray.origin + ray.direction * distance;
                }
            }
            return best != float.MaxValue;
        }

        static bool Enter(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0f, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                    return false;
            }
            // A ray starting inside a box leaves near at 0, a hit at distance 0, whereas Unity
            // does not report a collider that the ray starts inside.
            distance = near;
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
