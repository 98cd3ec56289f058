/*
 * Keeps a single PublishSettingsData for the whole process. The instance is created with the class
 * and is reachable only through Singleton.
 */
using UnityEngine;
using JetBrains.Annotations;

namespace FastVSL.UI.PublishSettings
{
    public class PublishSettingsStorage
    {
        /// <summary>
        /// The constructor is private, so the static field below holds the only instance.
        /// </summary>
        private PublishSettingsStorage()
        {
            Data = new PublishSettingsData();
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced, so every reader sees the same
        /// settings object.
        /// </summary>
        [NotNull]
        public IPublishSettingsModel Data { get; private set; }

        [NotNull]
        public static PublishSettingsStorage Singleton
        {
            get { return _singletonInstance; }
        }

        private static readonly PublishSettingsStorage _singletonInstance = new PublishSettingsStorage();
    }
}
