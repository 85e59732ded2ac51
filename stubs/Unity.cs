// Stand-in for the Unity engine core (UnityEngine, UnityEngine.Rendering): objects, components, the
// hierarchy, messages, the frame (Engine.Frame, the host's call), the math, meshes, materials,
// textures, physics and cameras. It draws nothing: a camera only notes the renderers it would draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum HideFlags { None }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public Object() => live.Add(this);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || ReferenceEquals(a, null) && !Alive(b) || ReferenceEquals(b, null) && !Alive(a);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            // Unity names a cloned ScriptableObject with a "(Clone)" suffix; this stub keeps the
            // original name.
            if (original is ScriptableObject) { var copy = (T)original.MemberwiseClone(); live.Add(copy); return copy; }
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Copy(root, map);
            clone.name = root.name + "(Clone)";
            // References that pointed into the original point into the copy.
            foreach (var component in map.Values.OfType<Component>()) Remap(component, map);
            clone.transform.parentT = null;
            clone.transform.SetParent(parent, false);
            Engine.Wake(clone);
            return (T)map[original];
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = (GameObject)original.MemberwiseClone();
            map[original] = clone; live.Add(clone);
            clone.components = original.components.Select(k =>
            {
                var copy = (Component)k.MemberwiseClone();
                copy.gameObject = clone; map[k] = copy; live.Add(copy);
                if (copy is MonoBehaviour b) b.awoken = b.started = false;
                return copy;
            }).ToList();
            clone.transform.children = new List<Transform>();
            foreach (var child in original.transform.children)
            {
                var copy = Copy(child.gameObject, map).transform;
                copy.parentT = clone.transform;
                clone.transform.children.Add(copy);
            }
            return clone;
        }

        static void Remap(Component component, Dictionary<Object, Object> map)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
                    else if (value is Object[] array)
                    {
                        array = (Object[])array.Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array[i] is Object item && map.TryGetValue(item, out mapped)) array[i] = mapped;
                        field.SetValue(component, array);
                    }
                }
        }

        // Unity destroys at the end of the frame; the stand-in does it at once.
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                g.transform.parentT?.children.Remove(g.transform);
                foreach (var child in g.transform.children.ToList()) DestroyImmediate(child.gameObject);
                foreach (var component in g.components.AsEnumerable().Reverse().ToList()) DestroyImmediate(component);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour b && b.awoken)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) Engine.Send(b, "OnDisable");
                    Engine.Send(b, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
            live.Remove(obj);
        }

        // There are no scene loads.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;
        public int layer { get; set; }

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unlike Unity, which sends OnDisable on deactivation and OnEnable on reactivation, this
        /// stub only sets the flag and then wakes behaviours that were never awoken.
        /// </summary>
        public void SetActive(bool value) { active = value; Engine.Wake(this); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }

        static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject)));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In Unity, setting this sends OnEnable or OnDisable to an awoken MonoBehaviour on an
        /// active object; this stub only stores the value.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;
        public int order { get; }
    }

    // Stand-in only: the player loop. The host runs one frame of the given length with Frame.
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls a message by reflection, with the spawning peer's NetworkManager as the Singleton.
        internal static void Send(Component target, string message)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null) return;
            var before = NetworkManager.scope;
            var spawner = target.GetComponent<NetworkObject>()?.manager;
            if (spawner) NetworkManager.scope = spawner;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
            finally { NetworkManager.scope = before; }
        }

        // Awake, then OnEnable, for the behaviours that became active in the hierarchy.
        internal static void Wake(GameObject g)
        {
            foreach (var b in g.GetComponentsInChildren<MonoBehaviour>())
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                    if (b.enabled) Send(b, "OnEnable");
                }
        }

        static bool Runs(MonoBehaviour b) => b && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        public static void Frame(float seconds = 0.02f)
        {
            Time.frameCount++;
            Time.timeAsDouble += seconds;
            foreach (var source in Object.live.OfType<AudioSource>().ToList()) source.Advance(seconds);
            var all = Object.live.OfType<MonoBehaviour>().OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            foreach (var b in all.Where(b => Runs(b) && !b.started)) { b.started = true; Send(b, "Start"); }
            foreach (var b in all) if (Runs(b) && b.started) Send(b, "Update");
            foreach (var b in all) if (Runs(b) && b.started) Send(b, "LateUpdate");
            RenderPipelineManager.Render();
            Keyboard.current.Release();
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static double timeAsDouble { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentT;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            // With worldPositionStays, Unity also adjusts localScale to keep the world scale; this
            // stub keeps only position and rotation.
            if (worldPositionStays) { position = oldPosition; rotation = oldRotation; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentT is null ? local : parentT.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var v = Quaternion.Inverse(localRotation) * ((parentT is null ? point : parentT.InverseTransformPoint(point)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        public Vector3 position
        {
            get => parentT is null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT is null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) => vector - planeNormal * (Dot(vector, planeNormal) / Dot(planeNormal, planeNormal));
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 z = forward.normalized, x = Vector3.Cross(upwards, z).normalized, y = Vector3.Cross(z, x);
            float trace = x.x + y.y + z.z, s;
            if (trace > 0) { s = (float)Math.Sqrt(trace + 1) * 2; return new Quaternion((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, s / 4); }
            if (x.x > y.y && x.x > z.z) { s = (float)Math.Sqrt(1 + x.x - y.y - z.z) * 2; return new Quaternion(s / 4, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s); }
            if (y.y > z.z) { s = (float)Math.Sqrt(1 + y.y - x.x - z.z) * 2; return new Quaternion((y.x + x.y) / s, s / 4, (z.y + y.z) / s, (z.x - x.z) / s); }
            s = (float)Math.Sqrt(1 + z.z - x.x - y.y) * 2;
            return new Quaternion((z.x + x.z) / s, (z.y + y.z) / s, s / 4, (x.y - y.x) / s);
        }

    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * .5f;
        public Vector3 max => center + size * .5f;

        public void Encapsulate(Vector3 point)
        {
            Vector3 low = Vector3.Min(min, point), high = Vector3.Max(max, point);
            center = (low + high) * .5f;
            size = high - low;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Math.Max(0, Math.Min(1, value));
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>
        /// Empty in this stub; Unity recomputes the mesh bounds from its vertices here.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MeshRenderer : Behaviour
    {
        public Material sharedMaterial;
        public bool forceRenderingOff;
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> properties;
        readonly HashSet<string> keywords;

        // Stand-in only: a material of a shader with these properties.
        internal Material(params string[] properties)
        {
            this.properties = properties.ToDictionary(p => p, p => (object)null);
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetTexture(string name, Texture2D value) => properties[name] = value;
        public Texture2D GetTexture(string name) => properties.TryGetValue(name, out var value) ? value as Texture2D : null;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The format, mip chain and linear arguments are ignored here, unlike Unity, which builds
        /// the texture with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { this.width = width; this.height = height; }

        // Takes the size from a PNG's header; anything else is refused.
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Unity also loads JPG data and decodes the pixels; this stub stores no pixels and
            // keeps only the width and height, read as big-endian values at bytes 16 and 20.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            int BigEndian(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            width = BigEndian(16);
            height = BigEndian(20);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Unity uses the rect and pivot to cut and place the sprite; this stub ignores both and
        /// keeps only the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Collider : Behaviour { }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        // The nearest enabled box on the mask's layers that the ray meets within maxDistance, in the
        // calling peer's world: a copy that another peer spawned is not there.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            // Only BoxColliders are tested, so other collider types never give a hit here, unlike
            // Unity.
            foreach (var box in Object.live.OfType<BoxCollider>().Where(b => b.enabled && b.gameObject.activeInHierarchy && (layerMask & 1 << b.gameObject.layer) != 0))
            {
                var spawner = box.GetComponentInParent<NetworkObject>()?.manager;
                if (spawner && spawner != NetworkManager.Singleton) continue;
                // In the box's own space the distance along the ray stays the world distance.
                Vector3 start = box.transform.InverseTransformPoint(origin), step = box.transform.InverseTransformPoint(origin + direction.normalized) - start;
                Vector3 low = box.center - box.size * .5f, high = box.center + box.size * .5f;
                // Because near starts at 0, a box that contains the origin is hit at distance 0,
                // unlike Unity, whose raycasts skip colliders the ray starts inside; the hit also
                // carries only the collider, without Unity's point, normal and distance.
                float near = 0, far = maxDistance;
                for (int i = 0; i < 3; i++)
                    if (Math.Abs(step[i]) < 1e-9f) { if (start[i] < low[i] || start[i] > high[i]) near = float.MaxValue; }
                    else
                    {
                        float a = (low[i] - start[i]) / step[i], b = (high[i] - start[i]) / step[i];
                        near = Math.Max(near, Math.Min(a, b));
                        far = Math.Min(far, Math.Max(a, b));
                    }
                if (near > far || near >= best) continue;
                best = near;
                hitInfo.collider = box;
            }
            return hitInfo.collider;
        }
    }

    public sealed class Camera : Behaviour
    {
        internal readonly List<MeshRenderer> drawn = new List<MeshRenderer>();
        // Stand-in only: the renderers this camera drew in the last frame.
        public IReadOnlyList<MeshRenderer> drawnRenderers => drawn;
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        internal static void Render()
        {
            // Unity culls by each camera's culling mask and view; this stub gives every camera all
            // enabled, active renderers that are not forced off.
            foreach (var camera in Object.live.OfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList())
            {
                beginCameraRendering?.Invoke(default, camera);
                camera.drawn.Clear();
                camera.drawn.AddRange(Object.live.OfType<MeshRenderer>().Where(r => r.enabled && !r.forceRenderingOff && r.gameObject.activeInHierarchy));
                endCameraRendering?.Invoke(default, camera);
            }
        }
    }
}
