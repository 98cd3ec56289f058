/*
 * A media library cell for one Pixabay image. Assigning PixabayData derives its element and
 * thumbnail ids, and Import fetches the full webformat image, stores it in the current
 * presentation's container and in PixabayStorage, then reports success, width, height and id
 * through the callback.
 */
using System;
using FastVSL.Core.Data;
using FastVSL.Pixabay;
using FastVSL.Presentations;
using FastVSL.Utils;
using UnityEngine;

namespace FastVSL.UI.MediaLibrary
{
    public class MediaLibraryWebElement : MediaLibraryElement
    {
        private PixabayData _pixabayData;

        public string ThumbnailId { get; private set; }

        public PixabayData PixabayData
        {
            get { return _pixabayData; }
            set
            {
                // Reassigning data with the same Id keeps the ids unchanged; e.g. Id 123 gives
                // ElementId "pixabay-123" and ThumbnailId "thumb-pixabay-123".
                if (_pixabayData != null && _pixabayData.Id.Equals(value.Id))
                {
                    return;
                }

                _pixabayData = value;
                ElementId = "pixabay-" + _pixabayData.Id;
                ThumbnailId = "thumb-" + ElementId;
            }
        }

        protected override void Import(Action<bool, int, int, string> callback)
        {
            // The id is captured once, so later data changes do not alter what is stored or
            // reported.
            var elementId = ElementId;
            if (elementId == null || PixabayData == null)
            {
                callback(false, 0, 0, null);
                return;
            }

            var container = Presentation.Current.Container;
            // Already in the presentation: reported at once with the sizes from PixabayData,
            // without downloading.
            if (container.Contains<Texture2D>(elementId, false))
            {
                callback(true, PixabayData.ImageWidth, PixabayData.ImageHeight, elementId);
                return;
            }

            FileLoader.LoadFile(new Uri(PixabayData.WebformatUrl),
                www =>
                {
                    var texture = www.texture;
                    TaskUtil.RunInBackground(() =>
                    {
                        try
                        {
                            container.Put(texture, elementId);
                            Configuration.PixabayStorage.Put(texture, elementId);
                            TaskUtil.RunSafeInMainThread(() => callback(true, texture.width, texture.height, elementId));
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                            // On failure the callback runs on the main thread too, like the
                            // success path.
                            TaskUtil.RunSafeInMainThread(() => callback(false, 0, 0, null));
                        }
                    });
                },
                message => { callback(false, 0, 0, null); });
        }
    }
}
