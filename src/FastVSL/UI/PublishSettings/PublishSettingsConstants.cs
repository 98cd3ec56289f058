/*
 * Holds the PlayerPrefs key, default slider value and folder-label length for publish settings.
 */
namespace FastVSL.UI.PublishSettings
{
    public class PublishSettingsConstants
    {
        /// <summary>
        /// PlayerPrefs key that keeps the last chosen export folder across runs.
        /// </summary>
        public const string LAST_PUBLISH_PATH_KEY = "LastPublishPath";
        public const float SLIDER_DAFULT_VALUE = 0.6f;
        /// <summary>
        /// Longest folder path shown before the label is cut and given an ellipsis.
        /// </summary>
        public const int MAX_FOLDER_PATH_LENGTH = 50;
    }
}
