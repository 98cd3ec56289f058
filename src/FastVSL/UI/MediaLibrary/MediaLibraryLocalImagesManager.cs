/*
 * Mirrors the ImageMetadata records in MainStorage as cells of the local image list. Initialize
 * adds a cell for each stored id and then subscribes this manager as a container listener, so
 * later additions add cells and removals or errors drop them; Clear and OnDestroy unsubscribe
 * again. Each cell is filled on a background task that reads its metadata and thumbnail from
 * storage and applies them on the main thread. AddImage imports a picked file, shows a pending
 * cell, and stores metadata under the id the import returns.
 */
using System;
using System.IO;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.UI.Alerts;
using FastVSL.Utils;
using FastVSL.Utils.UI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.UI.MediaLibrary
{
    /// <summary>
    /// Representation the LocalImageListGroup in MediaLibrary.
    /// </summary>
    public class MediaLibraryLocalImagesManager : MediaLibraryBaseManager, IContainerListener
    {
        /// <summary>
        /// Stored record for one imported image: its display name and the storage id of its
        /// thumbnail texture, which InitItem loads.
        /// </summary>
        [UsedImplicitly]
        public class ImageMetadata
        {
            public string Name;
            public string ThumbnailId;
        }

        private bool _isInitialized;
        private string _libraryPath;

        #region IContainerListener

        public void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value)
        {
            // Events before Initialize are ignored, since Initialize queries every stored id
            // anyway; keys that are not strings cannot match an ElementId.
            if (!_isInitialized || !(key is string))
            {
                return;
            }
            AddItem(key as string);
        }

        public void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value)
        {
        }

        public void ObjectWasRemoved<TKey>(object sender, TKey key, Type type)
        {
            // Drops the cell whose ElementId equals the key; with no match nothing changes.
            var existing = MediaLibraryElementsList.FirstOrDefault(element => string.Equals(element.ElementId, key as string));
            if (existing != null)
            {
                RemoveImage(existing);
            }
        }

        public void ObjectDidError<TKey, TError>(object sender, TKey key, TError error, Type type)
        {
            // A failing record is treated like a removed one, so no cell stays waiting for data
            // that cannot load.
            var existing = MediaLibraryElementsList.FirstOrDefault(element => string.Equals(element.ElementId, key as string));
            if (existing != null)
            {
                RemoveImage(existing);
            }
        }

        #endregion

        private void OnDestroy()
        {
            Configuration.MainStorage.SubscriberManager.Unsubcribe<ImageMetadata>(this);
        }

        /// <summary>
        /// Fill the image list with the proper elements
        /// </summary>
        public void Initialize()
        {
            // Repeated calls are no-ops until Clear resets the flag, so reopening the local tab
            // does not add cells twice.
            if (_isInitialized)
                return;
            _isInitialized = true;
            // Initialize items from cache.
            foreach (var oid in Configuration.MainStorage.Query<ImageMetadata>())
            {
                AddItem(oid);
            }

            // Listen all changes.
            Configuration.MainStorage.SubscriberManager.Subscribe<ImageMetadata>(this);
        }

        /// <summary>
        /// Clear any data to save the memory.
        /// </summary>
        public void Clear()
        {
            // Resetting the flag lets the next Initialize rebuild the list from storage;
            // unsubscribing first stops events from adding cells while the old ones are destroyed.
            _isInitialized = false;
            Configuration.MainStorage.SubscriberManager.Unsubcribe<ImageMetadata>(this);
            foreach (var element in MediaLibraryElementsList)
            {
                Destroy(element.gameObject);
            }

            Placeholder.gameObject.SetActive(true);
            MediaLibraryElementsList.Clear();
        }

        /// <summary>
        /// Creates a cell for an id not yet listed, or reuses the listed one, then loads its name
        /// and thumbnail off the main thread; reuse is what happens when AddImage stores metadata
        /// for a cell it already holds.
        /// </summary>
        private void AddItem(string oid)
        {
            // Find element
            var item = MediaLibraryElementsList.FirstOrDefault(element => string.Equals(element.ElementId, oid));

            // If the image is absent, create it
            if (item == null)
            {
                item = CreateCell(string.Empty);
                item.ElementId = oid;
                item.OnDeleteEvent = () => DeleteImage(item);
                item.ActivityIndicatorActive = true;
            }

            TaskUtil.RunInBackground(() => InitItem(item));
        }

        /// <summary>
        /// Runs on a background task: reads the metadata, then the thumbnail by
        /// metadata.ThumbnailId, from MainStorage, and posts each UI change to the main thread. Any
        /// exception is logged and the cell removed on the main thread.
        /// </summary>
        private void InitItem(MediaLibraryElement item)
        {
            try
            {
                var container = Configuration.MainStorage;
                var metadata = container.Get<ImageMetadata>(item.ElementId);
                TaskUtil.RunSafeInMainThread(() =>
                {
                    item.gameObject.name = metadata.Name;
                    item.SetName(metadata.Name);
                    // Sorting follows the rename because the GameObject name is what has just
                    // changed.
                    item.transform.SortByName();
                });

                var texture = container.Get<Texture2D>(metadata.ThumbnailId);
                TaskUtil.RunSafeInMainThread(() =>
                {
                    item.Texture = texture;
                    item.ActivityIndicatorActive = false;
                });
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                TaskUtil.RunSafeInMainThread(() => RemoveImage(item));
            }
        }

        /// <summary>
        /// Add new image.
        /// </summary>
        /// <param name="imagePath"></param>
        public void AddImage(string imagePath)
        {
            // The cell is labelled with the file name without extension, e.g.
            // "C:/Pictures/cat.png" gives "cat".
            var imageName = Path.GetFileNameWithoutExtension(imagePath);
            var item = CreateCell(Path.GetFileNameWithoutExtension(imagePath));
            item.ActivityIndicatorActive = true;
            ImageTools.ImportImage(Configuration.MainStorage, new Uri(imagePath),
                (oid, thumblnailId) =>
                {
                    // If the same image was imported, remove this element.
                    var existing =
                        MediaLibraryElementsList.FirstOrDefault(element => string.Equals(element.ElementId, oid));
                    // Another cell already holds this id, so the same image was imported before
                    // and the new cell is dropped without storing anything.
                    if (existing != null)
                    {
                        RemoveImage(item);
                        return;
                    }

                    // ElementId is set before the Put so that a later AddItem for this id, such as
                    // from ObjectWasAdded, finds this cell instead of creating a second one.
                    item.ElementId = oid;
                    Configuration.MainStorage.Put<string, ImageMetadata>(
                        new ImageMetadata {Name = imageName, ThumbnailId = thumblnailId}, oid);
                },
                message =>
                {
                    // On import failure the message is shown and the pending cell removed; it
                    // never got an id, so nothing was stored.
                    item.ActivityIndicatorActive = false;
                    Alert.ShowErrorMessage(message);
                    RemoveImage(item);
                },
                true
            );
        }

        /// <summary>
        /// Every cell created here gets a delete action that removes it from the list and the library.
        /// </summary>
        protected override MediaLibraryElement CreateCell(string texturePath)
        {
            var element = base.CreateCell(texturePath);
            element.OnDeleteEvent = () => DeleteImage(element);
            return element;
        }

        /// <summary>
        /// Removes the image's metadata from MainStorage, so it does not come back at the next opening, and
        /// its cell. The textures stay: other stored data (e.g. a background template) may share them.
        /// </summary>
        private void DeleteImage(MediaLibraryElement item)
        {
            // A cell still importing has no id yet and nothing stored.
            if (item.ElementId != null)
            {
                Configuration.MainStorage.Remove<ImageMetadata>(item.ElementId);
            }
            RemoveImage(item);
        }

        public void Search(string searchText)
        {
            // A null or empty text makes every cell visible again.
            if (string.IsNullOrEmpty(searchText))
            {
                ShowAllElements();
                return;
            }

            foreach (var element in MediaLibraryElementsList)
            {
                // Only the search text is lowercased, e.g. "Cat" becomes "cat"; a cell stays
                // active when its SearchName contains that.
                element.gameObject.SetActive(element.SearchName.Contains(searchText.ToLower()));
            }
        }

        private void ShowAllElements()
        {
            foreach (var element in MediaLibraryElementsList)
            {
                element.gameObject.SetActive(true);
            }
        }
    }
}
