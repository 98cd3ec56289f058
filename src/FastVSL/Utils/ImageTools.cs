/*
 * Imports images into a container under content-derived ids. FileLoader fetches the file, and a
 * background task hashes and decodes it and stores the texture if it is new. Back on the main
 * thread, a downscaled thumbnail can be added, made by drawing the texture into a temporary render
 * texture and reading it back. Callers get the texture id and thumbnail id, or a failure message.
 * Helpers also save textures as PNG and build solid-colour textures.
 */
using System;
using System.IO;
using FastVSL.Core.Data;
using FastVSL.Core.Data.Formatters;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Utils
{
    /// <summary>
    ///     Static class that adds helper methods to Container.
    ///     Import images see ImportImage.
    /// </summary>
    public static class ImageTools
    {
        public static void ImportImage(this IContainer container, [NotNull] Uri uri,
            [NotNull] Action<string, string> succeedAction,
            [NotNull] Action<string> failedAction, bool generateThumbnail = true)
        {
            // Identical content gives the same id, so an image already in the container is neither
            // decoded nor stored again; a failed decode turns both ids into null for the
            // main-thread step.
            Action<WWW> loadedAction = www =>
            {
                // The bytes are taken here, so the background task works only on the array.
                var bytes = www.bytes;

                TaskUtil.RunSafeInBackground(() =>
                {
                    var oid = bytes.ComputeObjectId();
                    var thumbnailId = ComputeThumbnailId(oid);

                    if (!container.Contains<Texture2D>(oid))
                    {
                        var texture = bytes.LoadImage();
                        if (texture != null)
                        {
                            container.Put(texture, oid);
                        }
                        else
                        {
                            oid = null; //indicates fail to load the image
                            thumbnailId = null;
                        }
                    }

                    TaskUtil.RunInMainThread(() =>
                    {
                        if (oid == null)
                        {
                            failedAction("Failed to load the image.");
                            return;
                        }

                        // With generateThumbnail false, the thumb- id is still passed on even
                        // though no such texture may be stored.
                        if (generateThumbnail && !container.Contains<Texture2D>(thumbnailId))
                        {
                            container.AddThumbnail(container.Get<Texture2D>(oid), oid, ref thumbnailId);
                        }

                        succeedAction(oid, thumbnailId);
                    });
                });
            };

            FileLoader.LoadFile(uri, loadedAction, failedAction);
        }

        /// <summary>
        /// When the texture is already small enough, no copy is stored and thumbnailId is set to
        /// the texture's own id, so both ids handed to the caller are equal.
        /// </summary>
        private static void AddThumbnail(this IContainer container, Texture2D texture, string textureId,
            ref string thumbnailId)
        {
            var thumbnail = texture.GenerateThumbnail();

            if (thumbnail == texture)
            {
                thumbnailId = textureId;
            }
            else
            {
                container.Put(thumbnail, thumbnailId);
            }
        }

        /// <summary>
        ///     Decodes image bytes into a texture, from any thread; null when they don't decode.
        /// </summary>
        [CanBeNull]
        public static Texture2D LoadImage([NotNull] this byte[] data)
        {
            return PngFormatter.LoadImage(data);
        }

        private static string ComputeThumbnailId(string oid)
        {
            return "thumb-" + oid;
        }

        private static Texture2D GenerateThumbnail(this Texture2D texture)
        {
            var width = texture.width;
            var height = texture.height;
            const int maxWidth = 256;
            const int maxHeight = 144;

            //Already small enought.
            if (width <= maxWidth || height <= maxHeight)
            {
                // Fitting either limit is enough: 4000x100 comes back unchanged because 100 <=
                // 144.
                return texture;
            }

            // The larger ratio makes at least one side meet its limit: 1920x1080 gives 0.1333 and
            // 256x144, while 1000x1000 gives max(0.256, 0.144) = 0.256 and 256x256.
            var ratio = Mathf.Max(maxWidth / (float) width, maxHeight / (float) height);

            // Casting truncates, so fractional sizes round down.
            return texture.Scale((int) (ratio * width), (int) (ratio * height), FilterMode.Bilinear);
        }

        private static Texture2D Scale(this Texture2D texture, int width, int height,
            FilterMode mode = FilterMode.Bilinear)
        {
            var rect = new Rect(0f, 0f, width, height);
            // The active render texture is saved so it can be put back after the read-back.
            var previous = RenderTexture.active;
            var renderTexture = GpuScaleTexture(texture, width, height, mode);

            var result = new Texture2D(width, height);
            // Reads from the active render target set by GpuScaleTexture, so that call must come
            // first. The target is then given back and the temporary render texture destroyed.
            result.ReadPixels(rect, 0, 0, true);
            result.Apply(true);
            RenderTexture.active = previous;
            UnityEngine.Object.Destroy(renderTexture);

            return result;
        }

        public static void SaveTexture([NotNull] Texture2D texture, [NotNull] string filePath)
        {
            var bytes = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
        }

        private static RenderTexture GpuScaleTexture(Texture2D src, int width, int height, FilterMode fmode)
        {
            // This sets the source texture's filter mode, leaves it set, and re-uploads the
            // texture before drawing.
            src.filterMode = fmode;
            src.Apply(true);

            //Create a new render texture for the blit.
            var renderTexture = new RenderTexture(width, height, 32);
            // The new target stays active on return; Scale reads from it and then restores the
            // previous one.
            Graphics.SetRenderTarget(renderTexture);

            // Sets unit coordinates with y running from 0 at the top to 1 at the bottom, so the
            // unit rect drawn below fills the whole target.
            GL.LoadPixelMatrix(0, 1, 1, 0);
            // Clears colour and depth to transparent black, so areas the drawn texture leaves
            // transparent read back as transparent black.
            GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
            Graphics.DrawTexture(new Rect(0, 0, 1.0f, 1.0f), src);
            return renderTexture;
        }
        
        /// <summary>
        /// Fills width times height pixels with one colour and uploads them without recomputing
        /// mipmaps; the defaults give a 1x1 texture.
        /// </summary>
        public static Texture2D CreateTexture(Color32 color, int width = 1, int height = 1)
        {
            var pixels = new Color32[width * height];

            for (long i = pixels.LongLength - 1; i >= 0; i--)
                pixels[i] = color;

            var texture = new Texture2D(width, height);
            texture.SetPixels32(pixels);
            texture.Apply(false);

            return texture;
        }
    }
}
