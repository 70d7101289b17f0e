// Stand-in for Unity's camera, physics, renderers, resources, canvases and audio. Nothing is drawn:
// the camera maths are real, a MeshRenderer's bounds are a unit mesh around its transform scaled by its
// lossy scale, and a SphereCollider's radius is scaled by the largest axis of the lossy scale.
// Resources.Load gives a blank placeholder named after the asset when a file of that name stands
// under the Resources folder beside the program. An AudioSource plays nothing: it prints one console
// line for each sound that it starts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public sealed class Camera : Behaviour
    {
        private const float FarClipPlane = 1000f;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public float aspect => pixelRect.width / pixelRect.height;

        private float HalfHeight => Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        /// <summary>x and y in pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float x = local.x / (local.z * HalfHeight * aspect);
            float y = local.y / (local.z * HalfHeight);
            return new Vector3((x + 1f) * 0.5f * pixelRect.width, (y + 1f) * 0.5f * pixelRect.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 point)
        {
            var local = new Vector3(
                (point.x / pixelRect.width * 2f - 1f) * HalfHeight * aspect,
                (point.y / pixelRect.height * 2f - 1f) * HalfHeight,
                1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Left, right, bottom, top, near and far, their normals pointing inwards.</summary>
        internal void GetFrustumPlanes(Plane[] planes)
        {
            float halfHeight = HalfHeight;
            float halfWidth = halfHeight * aspect;
            Quaternion turn = transform.rotation;
            Vector3 eye = transform.position;
            Vector3 forward = turn * Vector3.forward;
            planes[0] = new Plane(turn * new Vector3(1f, 0f, halfWidth), eye);
            planes[1] = new Plane(turn * new Vector3(-1f, 0f, halfWidth), eye);
            planes[2] = new Plane(turn * new Vector3(0f, 1f, halfHeight), eye);
            planes[3] = new Plane(turn * new Vector3(0f, -1f, halfHeight), eye);
            planes[4] = new Plane(forward, eye + forward * nearClipPlane);
            planes[5] = new Plane(-forward, eye + forward * FarClipPlane);
        }
    }

    public static class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) => camera.GetFrustumPlanes(planes);

        /// <summary>False when the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 nearest = bounds.center + Vector3.Scale(bounds.extents, new Vector3(
                    Math.Sign(plane.normal.x), Math.Sign(plane.normal.y), Math.Sign(plane.normal.z)));
                if (plane.GetDistanceToPoint(nearest) < 0f)
                    return false;
            }
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        /// <summary>The nearest sphere collider on an active object that the ray enters or starts in.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (SphereCollider sphere in Engine.objects.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.components.OfType<SphereCollider>()))
            {
                Vector3 scale = sphere.transform.lossyScale;
                float radius = sphere.radius * Mathf.Max(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z));
                Vector3 offset = ray.origin - sphere.transform.position;
                float along = Vector3.Dot(offset, ray.direction);
                float discriminant = along * along - (offset.sqrMagnitude - radius * radius);
                if (discriminant < 0f)
                    continue;
                float root = (float)Math.Sqrt(discriminant);
                float distance = -along - root >= 0f ? -along - root : -along + root;
                if (distance >= 0f && distance < nearest)
                {
                    nearest = distance;
                    hitInfo.collider = sphere;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;

        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public Material sharedMaterial;
        public bool useWorldSpace = true;
        public bool loop;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public float widthMultiplier = 1f;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder) || !Directory.EnumerateFiles(folder, name + ".*").Any())
                return null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>Only overlay canvases are laid out, where the camera is null and screen is world space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return cam == null;
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Announce(clip, 1f, loop);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale) => Announce(clip, volumeScale, false);

        /// <summary>One line for the speakers: the clip's name, "loop" when it loops, and a volume below 1.</summary>
        private static void Announce(AudioClip sound, float volume, bool looping)
        {
            if (sound == null)
                return;
            Console.WriteLine("♪ " + sound.name
                + (looping ? " (loop)" : "")
                + (volume < 1f ? " (" + volume.ToString("0.##", CultureInfo.InvariantCulture) + ")" : ""));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
