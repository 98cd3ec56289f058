using System;
using System.IO;
using FastVSL.Core.Data;
using FastVSL.Core.Data.Containers;
using FastVSL.LorviVik;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL
{
    /// <summary>
    /// The program's storages and folders, all under Application.persistentDataPath. The storages
    /// are created on first use, so the data folder can be chosen before.
    /// </summary>
    public static class Configuration
    {
        private const string _MAIN_STORAGE_FOLDER = "Storage";
        private const string _PIXABAY_STORAGE_FOLDER = "PixabayCache";
        private const string _PRESENTATIONS_FOLDER = "Presentations";
        private const string _AUDIO_LIBRARY_FOLDER = "AudioLibrary";
        private const string _DEFAULT_STORAGE_FOLDER = "DefaultStorage";

        /// <summary>
        /// The setting (environment variable) holding the asset store's address, e.g.
        /// "http://127.0.0.1:5000/". Without it sign-in fails with a connection error.
        /// </summary>
        public const string AssetStoreAddressSetting = "FASTVSL_ASSETSTORE_URL";

        private static readonly object _lock = new object();
        private static IContainer _mainStorage;
        private static IContainer _pixabayStorage;

        /// <summary>
        /// The program's persistent storage: presentation library, media library, global audio
        /// library, background templates, upload queue, sign-in data. Its SubscriberManager is the
        /// program's change notification bus. It is the asset store's container: the data stored here
        /// over the read-only defaults shipped under StreamingAssets, and the signed-in user's templates.
        /// </summary>
        [NotNull]
        public static IContainer MainStorage
        {
            get
            {
                lock (_lock)
                {
                    return _mainStorage ?? (_mainStorage = new LorviVikContainer(AssetStoreUri,
                        new FileSystemContainer(GetDataFolder(_MAIN_STORAGE_FOLDER)),
                        new ImmutableFileSystemContainer(Path.Combine(Application.streamingAssetsPath, _DEFAULT_STORAGE_FOLDER))));
                }
            }
        }

        /// <summary>
        /// Persistent cache of the images downloaded from Pixabay.
        /// </summary>
        [NotNull]
        public static IContainer PixabayStorage
        {
            get
            {
                lock (_lock)
                {
                    return _pixabayStorage ?? (_pixabayStorage = new FileSystemContainer(GetDataFolder(_PIXABAY_STORAGE_FOLDER)));
                }
            }
        }

        /// <summary>
        /// The folder that holds a folder per presentation.
        /// </summary>
        [NotNull]
        public static string PresentationPath => GetDataFolder(_PRESENTATIONS_FOLDER);

        /// <summary>
        /// The folder of the global audio library's files.
        /// </summary>
        [NotNull]
        public static string AudioLibraryPath => GetDataFolder(_AUDIO_LIBRARY_FOLDER);

        /// <summary>
        /// Set by the Vimeo uploader once it is ready; until then publishing to Vimeo is refused.
        /// </summary>
        public static bool IsVimeoAvailable { get; internal set; }

        /// <summary>
        /// Set by the Wistia uploader once it is ready; until then publishing to Wistia is refused.
        /// </summary>
        public static bool IsWistiaAvailable { get; internal set; }

        /// <summary>
        /// Drops the storages, so the next use opens them again under the current data folder.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _mainStorage = null;
                _pixabayStorage = null;
            }
        }

        [NotNull]
        private static Uri AssetStoreUri
        {
            get
            {
                string address = Environment.GetEnvironmentVariable(AssetStoreAddressSetting);
                return new Uri(string.IsNullOrEmpty(address) ? "http://127.0.0.1:0/" : address.TrimEnd('/') + "/");
            }
        }

        [NotNull]
        private static string GetDataFolder([NotNull] string name)
        {
            return Path.Combine(Application.persistentDataPath, name);
        }

        /// <summary>
        /// Snapping while dragging.
        /// </summary>
        public static class Snapping
        {
            /// <summary>
            /// Dragged slide elements snap to the grid cells. No control turns it on.
            /// </summary>
            public static bool IsGridSnappingEnabled { get; set; }
        }
    }
}
