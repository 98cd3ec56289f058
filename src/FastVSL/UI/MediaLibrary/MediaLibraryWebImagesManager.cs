/*
 * Keeps the web image list in step with a Pixabay search result. LoadPixabayPreviewImages removes
 * cells whose data Id is absent from the new result, adds cells for Ids not yet shown, and starts
 * a background task per new cell that takes its preview from PixabayStorage or downloads and
 * caches it. Every cell in this list is treated as a MediaLibraryWebElement.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.Pixabay;
using FastVSL.Utils;
using FastVSL.Utils.UI;
using UnityEngine;

namespace FastVSL.UI.MediaLibrary
{
    /// <summary>
    /// Representation the WebImageListGroup in MediaLibrary.
    /// </summary>
    public class MediaLibraryWebImagesManager : MediaLibraryBaseManager
    {
        /// <summary>
        /// Runs as a coroutine started by the window; all work happens before its single yield.
        /// </summary>
        internal IEnumerator LoadPixabayPreviewImages(PixabayData[] dataList)
        {
            RemoveRedudantItems(dataList);
            AddLuckingItems(dataList);
            yield return null;
        }

        private void RemoveRedudantItems(PixabayData[] dataList)
        {
            // Cells are collected first and removed afterwards, so the list is not changed while
            // it is iterated.
            List<MediaLibraryWebElement> itemsToDestroy = new List<MediaLibraryWebElement>();
            foreach (var elementBase in MediaLibraryElementsList)
            {
                var element = (MediaLibraryWebElement) elementBase;
                if (dataList.Any(data => data.Id == element.PixabayData.Id))
                {
                    continue;
                }

                itemsToDestroy.Add(element);
            }

            foreach (var mediaLibraryWebElement in itemsToDestroy)
            {
                // Stopping the cell's coroutines before destroying it ends any work it has
                // running.
                mediaLibraryWebElement.StopAllCoroutines();
                Destroy(mediaLibraryWebElement.gameObject);
                MediaLibraryElementsList.Remove(mediaLibraryWebElement);
            }
        }

        private void AddLuckingItems(IEnumerable<PixabayData> dataList)
        {
            foreach (var data in dataList)
            {
                var dataId = data.Id;
                if (
                    MediaLibraryElementsList.Any(
                        element => ((MediaLibraryWebElement) element).PixabayData.Id == dataId))
                {
                    continue;
                }

                // The size string, e.g. 640 by 427 gives "640x427", is what CreateCell receives as
                // texture path.
                var texturePath = data.WebformatWidth + "x" + data.WebformatHeight;
                var mediaLibraryElement = CreateCell(texturePath) as MediaLibraryWebElement;
                // PixabayData is set before Init starts because it also sets the ThumbnailId that
                // Init looks up.
                mediaLibraryElement.PixabayData = data;
                mediaLibraryElement.transform.SortByName();
                TaskUtil.RunSafeInBackground(() => Init(mediaLibraryElement));
            }
        }

        public void Clear()
        {
            foreach (var element in MediaLibraryElementsList)
            {
                Destroy(element.gameObject);
            }

            Placeholder.gameObject.SetActive(true);
            MediaLibraryElementsList.Clear();
        }

        private void Init(MediaLibraryWebElement element)
        {
            var container = Configuration.PixabayStorage;

            // Cache hit: the texture is read on the background task and applied on the main
            // thread.
            if (container.Contains<Texture2D>(element.ThumbnailId, false))
            {
                var texture = container.Get<Texture2D>(element.ThumbnailId);
                TaskUtil.RunSafeInMainThread(() =>
                {
                    // A cell destroyed (a destroyed Unity object compares equal to null) or hidden
                    // in the meantime is left alone.
                    if (element == null || element.gameObject == null || !element.gameObject.activeSelf)
                    {
                        return;
                    }

                    element.Texture = texture;
                    element.ActivityIndicatorActive = false;
                });
            }
            else
            {
                FileLoader.LoadFile(new System.Uri(element.PixabayData.PreviewUrl),
                    www =>
                    {
                        var texture = www.texture;
                        TaskUtil.RunSafeInBackground(() =>
                        {
                            // The download is cached in the background under the thumbnail id, so
                            // a later search with this image reads it from storage.
                            container.Put(texture, element.ThumbnailId);
                        });
                        if (element == null || element.gameObject == null || !element.gameObject.activeSelf)
                        {
                            return;
                        }
                        element.Texture = texture;
                        element.ActivityIndicatorActive = false;
                    },
                    message =>
                    {
                        // A failed preview download removes the cell.
                        element.ActivityIndicatorActive = false;
                        RemoveImage(element);
                    });
            }
        }
    }
}
