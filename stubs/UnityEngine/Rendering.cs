// Stand-in for Unity's rendering components (Renderer and its kinds, Light, ParticleSystem, Camera, Graphics, GL):
// nothing is drawn; they hold the state the game reads back (visibility, per-renderer material copies, play state).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = { new Material() };
        readonly HashSet<Material> _instances = new HashSet<Material>();
        bool _visible = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>Whether a camera sees it: the value the host or a test set (default true), and never while disabled or inactive.</summary>
        public bool isVisible { get => _visible && m_Enabled && gameObject.activeInHierarchy; set => _visible = value; }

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

    /// <summary>Records whether it plays and how often it was started.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int playCount { get; private set; }
        public float startLifetime { get; set; } = 5f;

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Affected(withChildren)) { p.isPlaying = true; p.playCount++; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Affected(withChildren)) p.isPlaying = false; }
        IEnumerable<ParticleSystem> Affected(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public int renderCount { get; private set; }
        public float aspect => targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
        public void Render() => renderCount++;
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
