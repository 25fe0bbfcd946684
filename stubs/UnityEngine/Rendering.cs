// Part of a stand-in for the Unity engine: materials, renderers, meshes, particles, audio, gizmos and GUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material() { }

        public Material(Material source)
        {
            if ((object)source == null) return;
            name = source.name;
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }
    }

    public class Renderer : Component
    {
        private Material _instance;

        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own copy of sharedMaterial, made on first use.</summary>
        public Material material
        {
            get
            {
                if ((object)_instance == null || (object)sharedMaterial != _instance)
                {
                    _instance = new Material(sharedMaterial);
                    _instance.name = ((object)sharedMaterial != null ? sharedMaterial.name : "") + " (Instance)";
                    sharedMaterial = _instance;
                }
                return _instance;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class ParticleSystem : Component
    {
        public float startSize { get; set; } = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        /// <summary>Stand-in only: every clip played, in order.</summary>
        public List<AudioClip> playedClips { get; private set; } = new List<AudioClip>();

        /// <summary>
        /// Records the clip and makes no sound, and volumeScale is ignored, while Unity plays the
        /// clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { playedClips.Add(clip); }

        internal override void OnCloned() { playedClips = new List<AudioClip>(); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>Draws nothing: the stand-in has no scene view.</summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Immediate-mode GUI: what OnGUI draws is collected into Player.Drawn.</summary>
    public static class GUI
    {
        public static void Box(Rect position, string text) { Add("Box:" + text); }

        /// <summary>True when the host pressed this text (Player.PressButton) before this frame.</summary>
        public static bool Button(Rect position, string text)
        {
            Add("Button:" + text);
            return Player.ConsumePress(text);
        }

        private static void Add(string entry)
        {
            if (Player.drawing != null) Player.drawing.Add(entry);
        }
    }
}
