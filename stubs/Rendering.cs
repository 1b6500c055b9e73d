// Stand-in for the Unity engine's rendering: not the real engine. Shaders, materials, textures and sprites hold their
// values so they can be read back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<int, float> _globalFloats = new Dictionary<int, float>();

        Shader() { }

        // Any name is found: the same blank shader for the same name.
        public static Shader Find(string name)
        {
            lock (_shaders)
            {
                if (!_shaders.TryGetValue(name, out Shader shader) || shader == null) _shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => _globalFloats[nameID] = value;
        public static float GetGlobalFloat(int nameID) => _globalFloats.TryGetValue(nameID, out float v) ? v : 0f;
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<int, object> _values;

        public Material(Shader shader)
        {
            this.shader = shader;
            _values = new Dictionary<int, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _values = new Dictionary<int, object>(source._values);
        }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;

        // A property never set reads as zero (the stand-in's shaders have no defaults).
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth and format arguments are dropped, unlike Unity, where the texture keeps them
        /// as its depth and format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing. Unity instead reuses
        /// pooled textures of matching size and format and takes them back on release.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }

        public bool Create() => true;
        public void Release() { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads leave dest as it was, unlike Unity, which renders source into dest,
        /// through mat when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder,
            int topBorder, int bottomBorder, Color color) { }
    }

    public sealed class Sprite : Object
    {
        [NonSerialized] readonly List<Vector2> _shape = new List<Vector2>();

        Sprite() { }

        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        // A blank sprite filling its own w x h texture, with one rectangular physics shape around its centre
        // (in units of 100 pixels, the engine's default pixels per unit).
        public static Sprite CreateBlank(string name, float width = 100f, float height = 100f)
        {
            var texture = new Texture2D(Mathf.CeilToInt(width), Mathf.CeilToInt(height)) { name = name };
            var sprite = new Sprite { name = name, texture = texture, rect = new Rect(0f, 0f, width, height) };
            float x = width / 200f, y = height / 200f;
            sprite._shape.AddRange(new[] { new Vector2(-x, -y), new Vector2(-x, y), new Vector2(x, y), new Vector2(x, -y) });
            return sprite;
        }

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx != 0) throw new IndexOutOfRangeException($"Index {shapeIdx} is out of bounds of shape count 1.");
            physicsShape.Clear();
            physicsShape.AddRange(_shape);
            return _shape.Count;
        }
    }
}
