using FastVSL.UI.Slides;
using UnityEngine;

namespace FastVSL
{
    /// <summary>
    /// Renders the render camera into its target texture for full-size snapshots and 256x144
    /// thumbnails.
    /// </summary>
    public class RenderManager : MonoBehaviour
    {
        [SerializeField] private Camera renderCamera;

        private RenderTexture renderTexture;
        public RenderTexture scaleRenderTexture;
        public Texture2D screenShot;

        public static RenderManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;

            renderTexture = renderCamera.targetTexture;
            var w = renderTexture.width;
            var h = renderTexture.height;
            // The scale target has the thumbnail's 256x144 size, so the whole camera image is drawn
            // into it and read back whole.
            scaleRenderTexture = new RenderTexture(256, 144, 0,
                RenderTextureFormat.Default);
            screenShot = new Texture2D(w, h, TextureFormat.RGB24, true);
        }

        internal void MakeThumbnail(ref Texture2D thumbnail)
        {
            // ReadPixels reads from the active render texture, so the target is set active before
            // rendering.
            RenderTexture.active = renderTexture;
            renderCamera.Render();
            screenShot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            screenShot.Apply();
            Scaled(screenShot, 256, 144, ref thumbnail);
        }

        /// <summary>
        /// Renders one slide, which is usually hidden: it is shown on top of the others for the
        /// render and then put back as it was.
        /// </summary>
        internal void MakeThumbnail(SlideController slide, Texture2D thumbnail)
        {
            bool wasActive = slide.gameObject.activeSelf;
            int index = slide.transform.GetSiblingIndex();
            slide.gameObject.SetActive(true);
            slide.transform.SetAsLastSibling();
            MakeThumbnail(ref thumbnail);
            slide.transform.SetSiblingIndex(index);
            slide.gameObject.SetActive(wasActive);
        }

        internal void MakeSnapshot(ref Texture2D snapshot)
        {
            RenderTexture.active = renderTexture;
            renderCamera.Render();
            // The snapshot texture must be at least as large as the render texture.
            snapshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            snapshot.Apply();
        }

        private void Scaled(Texture2D src, int width, int height, ref Texture2D result)
        {
            var texR = new Rect(0, 0, width, height);
            Gpu_scale(src, width, height, FilterMode.Trilinear);

            //Get rendered data back to a new texture
            result.Resize(width, height);
            // Reads the width x height pixels of whatever render target is active, which Gpu_scale
            // left as scaleRenderTexture of that size.
            result.ReadPixels(texR, 0, 0, true);
            result.Apply();
        }

        private void Gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            src.Apply(true);

            Graphics.SetRenderTarget(scaleRenderTexture);
            // Pixel matrix 0..1 with Y flipped, so the unit rect fills the whole target.
            GL.LoadPixelMatrix(0, 1, 1, 0);
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }
    }
}
