/*
 * Binds the publish-settings form fields to PublishSettingsController. ShowWindow copies the
 * shared settings into the fields, stores the controller and opens the quality tab. Each UI event
 * handler forwards straight to the matching controller method, and the controller writes back
 * through SetDestinationFolderView and SetFileName. Every forwarder uses the controller stored by
 * ShowWindow, so they work only after the window has been shown once.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.PublishSettings
{
    public class PublishSettingsWindow : MonoBehaviour
    {
        [SerializeField]
        private InputField _descriptionText;

        [Header("MetaData")]
        [SerializeField]
        private Toggle _enableMetadataToggle;

        [SerializeField]
        private InputField _fileNameText;

        [Header("Publish Settings")]
        [SerializeField]
        private Text _folderPathText;

        [SerializeField]
        private InputField _keywordsText;

        [SerializeField]
        private Toggle _metadataToggle;

        /// <summary>
        /// Set only in ShowWindow. The event forwarders below depend on it.
        /// </summary>
        private PublishSettingsController _parentController;

        [Header("Tabs")]
        [SerializeField]
        private Toggle _qualityToggle;

        [SerializeField]
        private InputField _titleText;

        [SerializeField]
        private Slider _videoQualitySlider;

        public void ShowWindow(PublishSettingsController parentController)
        {
            _parentController = parentController;

            SetViewFromData(parentController.SettingsData);
            // The tab toggles' onValueChanged events are raised by hand. This makes the tab
            // listeners run even when isOn already had that value, so the window always reopens on
            // the quality tab with the metadata tab off.
            _qualityToggle.isOn = true;
            _qualityToggle.onValueChanged.Invoke(true);
            _metadataToggle.isOn = false;
            _metadataToggle.onValueChanged.Invoke(false);

            gameObject.SetActive(true);
        }

        private void SetViewFromData(IPublishSettingsModel data)
        {
            SetDestinationFolderView(data.DestPath);
            SetFileName(data.FileName);
            _videoQualitySlider.value = data.VideoQuality;
            _titleText.text = data.MetaTitle;
            _descriptionText.text = data.MetaDescription;
            _keywordsText.text = data.MetaKeywords;
            _enableMetadataToggle.isOn = data.IsMetaEnabled;
        }

        [UsedImplicitly]
        public void OnSelectFolder()
        {
            _parentController.OnChangeDirectoryClick();
        }

        [UsedImplicitly]
        public void OnPublish()
        {
            _parentController.OnPublishClick();
        }

        public void OnCancel()
        {
            _parentController.OnCancelClick();
        }

        [UsedImplicitly]
        public void OnEndEditTitle(string value)
        {
            _parentController.OnEndEditTitle(value);
        }

        [UsedImplicitly]
        public void OnEndEditDescription(string value)
        {
            _parentController.OnEndEditDescription(value);
        }

        [UsedImplicitly]
        public void OnEndEditKeywords(string value)
        {
            _parentController.OnEndEditKeywords(value);
        }

        [UsedImplicitly]
        public void OnEndEditFileName(string value)
        {
            _parentController.OnEndEditFileName(value);
        }

        [UsedImplicitly]
        public void OnEndEditVideoQuality(float value)
        {
            _parentController.OnEndEditVideoQuality(value);
        }

        [UsedImplicitly]
        public void OnMetaEnableToggleChanged(bool value)
        {
            _parentController.OnMetaEnableToggleChanged(value);
        }

        internal void SetDestinationFolderView(string value)
        {
            // Long paths are cut to the first 50 characters plus "…". A 60-character path shows 50
            // characters and the ellipsis, while a 50-character path shows in full.
            _folderPathText.text = (value.Length <=
                                    PublishSettingsConstants.MAX_FOLDER_PATH_LENGTH)
                ? value
                : value.Substring(0, PublishSettingsConstants.MAX_FOLDER_PATH_LENGTH) + "…";
        }

        internal void SetFileName(string value)
        {
            _fileNameText.text = value;
            // Forces the label to redraw at once, so a name reverted by the controller appears
            // without waiting for the next layout pass.
            _fileNameText.ForceLabelUpdate();
        }
    }
}
