// Stand-in for Unity's RenderTexture, CustomRenderTexture, Camera, Canvas, Graphics and GL (engine host;
// not rebuilt): a renderer stand-in that draws nothing. Targets only remember the colour they were last
// cleared to, so Texture2D.ReadPixels returns that colour.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_TemporaryPool = new List<RenderTexture>();
        private bool m_InTemporaryUse;

        // What the screen (no active target) was last cleared to.
        internal static Color screenColor = new Color(0f, 0f, 0f, 1f);

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            foreach (RenderTexture rt in s_TemporaryPool)
            {
                if (!rt.m_InTemporaryUse && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    rt.m_InTemporaryUse = true;
                    return rt;
                }
            }
            var created = new RenderTexture(width, height, depthBuffer, format) { m_InTemporaryUse = true, name = "TempBuffer" };
            s_TemporaryPool.Add(created);
            return created;
        }

        // The renderer stand-in's only drawing: the target (or, without one, the screen) takes the colour.
        internal static void Clear(RenderTexture target, Color colour)
        {
            if (target != null)
            {
                target.clearColor = colour;
            }
            else
            {
                screenColor = colour;
            }
        }
    }

    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height, RenderTextureFormat format) : base(width, height, 0, format)
        {
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// The default matches Unity's camera background (RGBA 49, 77, 121, 5 out of 255). Unlike
        /// Unity, it has no setter, so every Render clears to this colour.
        /// </summary>
        public Color backgroundColor { get; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        // Draws nothing: the target (or the screen) is cleared to the background colour.
        public void Render()
        {
            RenderTexture.Clear(targetTexture, backgroundColor);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        /// <summary>
        /// Fixed at 1 with no setter. In Unity the scale factor is settable and changed by
        /// CanvasScaler.
        /// </summary>
        public float scaleFactor { get; } = 1f;
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        /// <summary>
        /// The body is empty: nothing is drawn and no target's colour changes, unlike Unity, which
        /// draws the texture into the active target.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    public static class GL
    {
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        /// <summary>
        /// Unlike Unity, clearDepth and depth are ignored, since targets hold no depth, only a
        /// colour.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor)
            {
                RenderTexture.Clear(RenderTexture.active, backgroundColor);
            }
        }
    }
}
