// Stand-in for the Unity engine's drawing, lighting and UI types (with TextMesh Pro's text), which
// cannot be had here. Plain: nothing is rendered; each keeps what is set on it as data, for the host
// to read.
using UnityEngine;

namespace UnityEngine
{
    public enum LineAlignment
    {
        View
    }

    public enum LineTextureMode
    {
        Stretch
    }

    public enum LightType
    {
        Point
    }

    public enum LightShadows
    {
        None
    }

    public enum FilterMode
    {
        Bilinear
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Shader : Object
    {
        // Every shader is there in this stand-in.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
        public int renderQueue { get; set; }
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

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys { get; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            this.color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored here; in Unity, mipChain true makes the texture
        /// carry mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        /// <summary>
        /// wrapMode starts as Clamp, the only value this enum has, while a new Unity texture starts
        /// with Repeat.
        /// </summary>
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) => this.pixels[y * this.width + x] = color;
        public Color GetPixel(int x, int y) => this.pixels[y * this.width + x];

        // Nothing is uploaded anywhere, so the pixels are already what a reader sees.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// A new line has no points here, unlike Unity, which starts a LineRenderer with two.
        /// </summary>
        private Vector3[] positions = new Vector3[0];

        /// <summary>
        /// useWorldSpace starts false here, unlike Unity, where a new LineRenderer has it true.
        /// </summary>
        public bool useWorldSpace { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public float widthMultiplier { get; set; }
        public Gradient colorGradient { get; set; }

        public int positionCount
        {
            get => this.positions.Length;
            set => System.Array.Resize(ref this.positions, value);
        }

        public Vector3 GetPosition(int index) => this.positions[index];
        public void SetPosition(int index, Vector3 position) => this.positions[index] = position;

        // Takes as many points as positionCount holds, as the engine does.
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, this.positions, System.Math.Min(positions.Length, this.positions.Length));
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
    }

    public class BoxCollider : Component
    {
        public bool isTrigger { get; set; }
        public Vector3 size { get; set; }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public enum FontStyles
    {
        Bold
    }

    public enum TextAlignmentOptions
    {
        Left
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; }
        public float fontSize { get; set; }
        public FontStyles fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAlignmentOptions alignment { get; set; }
    }
}
