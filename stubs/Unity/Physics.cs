// Stand-in for UnityEngine's camera, physics raycasts against box colliders, and the renderer parts
// (meshes, materials, instanced drawing counted per frame, particle systems, animators, ScriptableObject).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal bool Intersect(Ray ray, out float distance)
        {
            distance = 0;
            var o = transform.InverseTransformPoint(ray.origin) - center;
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (origin[i] < -half[i] || origin[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - origin[i]) / dir[i], t2 = (half[i] - origin[i]) / dir[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMax < Math.Max(tMin, 0)) return false;
            // A ray that starts inside a box hits it here at distance 0, whereas Unity's
            // Physics.Raycast does not report a collider that contains the ray's origin.
            distance = Math.Max(tMin, 0);
            return true;
        }
    }

    public static class Physics
    {
        internal static readonly List<BoxCollider> Colliders = new List<BoxCollider>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (var box in Colliders)
            {
                if (!box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.Intersect(ray, out float distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance) };
                }
            }
            return found;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Engine.Objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>A perspective camera over the Screen size.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            float x = (2f * position.x / Screen.width - 1f) * tan * aspect, y = (2f * position.y / Screen.height - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        /// <summary>The inverse of ScreenPointToRay, for the host to aim the mouse at a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            float x = local.x / local.z / (tan * aspect), y = local.y / local.z / tan;
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>
        /// Here sharedMaterial is the same object as material, whereas in Unity reading material
        /// gives the renderer its own copy, so edits to it do not reach other renderers that share
        /// the original.
        /// </summary>
        public Material sharedMaterial => material;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        /// <summary>
        /// Likewise mesh and sharedMesh are one object here, while Unity's MeshFilter.mesh
        /// duplicates a shared mesh when it is first read.
        /// </summary>
        public Mesh sharedMesh => mesh;
    }

    /// <summary>Draws nothing: counts the instances it is handed per frame, by mesh.</summary>
    public static class Graphics
    {
        private static readonly Dictionary<Mesh, int> Drawn = new Dictionary<Mesh, int>();

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count)
        {
            if (count > 1023) throw new ArgumentException("DrawMeshInstanced takes at most 1023 instances");
            Drawn.TryGetValue(mesh, out int n);
            Drawn[mesh] = n + count;
        }

        public static int InstancesDrawn(Mesh mesh) => Drawn.TryGetValue(mesh, out int n) ? n : 0;
        internal static void BeginFrame() => Drawn.Clear();
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        /// <summary>
        /// Play has an empty body and nothing is emitted, where Unity would start the particle
        /// system.
        /// </summary>
        public void Play() { }
    }

    public class Animator : Behaviour
    {
        public float NormalizedTime { get; private set; }
        public void ForceStateNormalizedTime(float normalizedTime) => NormalizedTime = normalizedTime;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public class AsyncOperation { }

    /// <summary>
    /// Loads take effect at the end of the frame (an asynchronous load one frame later), with the builder the host
    /// registered for the name.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestScene(sceneName, 0);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.RequestScene(sceneName, 1);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Antialiasing antialiasingMode;
    }
}
