// Stand-in for Unity's rendering components (Renderer and its kinds, Light, ParticleSystem, Camera, Graphics, GL):
// nothing is drawn; they hold the state the game reads back (visibility to the cameras, per-renderer material copies,
// play state).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = { new Material() };
        readonly HashSet<Material> _instances = new HashSet<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>Whether a camera sees it: enabled and active, its position in an enabled camera's view (see Camera.Sees).</summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy && Camera.Sees(transform.position, gameObject.layer);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        /// <summary>The first material, copied for this renderer on first use as Unity does; setting it shares the given one again.</summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { for (var i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set => m_Materials = (Material[])value.Clone();
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m != null && !_instances.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                _instances.Add(m);
                m_Materials[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public float widthMultiplier { get; set; } = 1f; }

    public class Light : Behaviour { }

    /// <summary>Records whether it plays.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float startLifetime { get; set; } = 5f;

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Affected(withChildren)) p.isPlaying = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Affected(withChildren)) p.isPlaying = false; }
        IEnumerable<ParticleSystem> Affected(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> All = new List<Camera>();
        public Camera() => All.Add(this);

        public RenderTexture targetTexture { get; set; }
        /// <summary>The vertical view angle in degrees and the far plane's distance, Unity's defaults unless the host sets others.</summary>
        public float fieldOfView { get; set; } = 60f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>The layers it shows; all unless the host sets others.</summary>
        public int cullingMask { get; set; } = -1;
        public float aspect => targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
        public void Render() { }

        /// <summary>Whether a point on the layer lies in front of an enabled camera showing that layer, within its field of view
        /// (at its aspect) and its far plane.</summary>
        internal static bool Sees(Vector3 point, int layer)
        {
            All.RemoveAll(c => c.destroyed);
            foreach (var c in All)
            {
                if (c.gameObject.isAsset || !c.isActiveAndEnabled || (c.cullingMask & 1 << layer) == 0) continue;
                var p = Quaternion.Inverse(c.transform.rotation) * (point - c.transform.position);
                var half = (float)System.Math.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
                if (p.z > 0f && p.z <= c.farClipPlane && Mathf.Abs(p.y) <= half && Mathf.Abs(p.x) <= half * c.aspect) return true;
            }
            return false;
        }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
