/*
 * Holds the editable export settings and sets their starting values.
 */
using System;
using UnityEngine;

namespace FastVSL.UI.PublishSettings
{
    public class PublishSettingsData : IPublishSettingsModel
    {
        public PublishSettingsData()
        {
            // Starts from the last folder saved in PlayerPrefs, or from the user's Documents
            // folder when none has been saved. This runs only when the instance is constructed.
            DestPath = PlayerPrefs.GetString(PublishSettingsConstants.LAST_PUBLISH_PATH_KEY,
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            FileName = "EditorProject";
            // Defaults to 0.6 on the quality slider, with metadata enabled and empty description
            // and keywords.
            VideoQuality = PublishSettingsConstants.SLIDER_DAFULT_VALUE;
            IsMetaEnabled = true;
            MetaTitle = "EditorProject";
            MetaDescription = string.Empty;
            MetaKeywords = string.Empty;
        }

        public string DestPath { get; set; }

        public string FileName { get; set; }

        public float VideoQuality { get; set; }

        public bool IsMetaEnabled { get; set; }

        public string MetaTitle { get; set; }

        public string MetaDescription { get; set; }

        public string MetaKeywords { get; set; }
    }
}
