/*
 * Runs the publish-settings dialog that exports the presentation to an MP4 file. It edits the one
 * shared settings object from PublishSettingsStorage, which PublishSettingsWindow fills into its
 * fields and reports changes back to through the OnEndEdit handlers. On publish it checks the
 * folder, then the file name, then whether the file already exists. Only after that does it hide
 * the dialog and hand the settings to the scene's VideoCreator.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using FastVSL.ExportVideo;
using FastVSL.Internationalization;
using JetBrains.Annotations;
using FastVSL.Utils;
using FastVSL.UI.Alerts;
using FastVSL.Utils.WindowManager;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.UI.PublishSettings
{
    public class PublishSettingsController : UiWindow
    {
        [SerializeField]
        private Image modalImage;

        /// <summary>
        /// Set in Awake, so it points at the most recently awakened instance.
        /// </summary>
        public static PublishSettingsController Instance { get; private set; }

        public UnityAction<string> OnSuccessfulExport { get; set; }

        [SerializeField]
        private PublishSettingsWindow publishSettingsWindow;

        /// <summary>
        /// Every read goes to the process-wide storage singleton. Edits therefore survive closing
        /// and reopening the dialog.
        /// </summary>
        [NotNull]
        internal IPublishSettingsModel SettingsData
        {
            get { return PublishSettingsStorage.Singleton.Data; }
        }

        private void Awake()
        {
            Instance = this;
        }

        public void SetModalMode(bool enable)
        {
            modalImage.enabled = enable;
        }

        public override void ShowWindow()
        {
            base.ShowWindow();

            // The window reads SettingsData and stores this controller as its parent. That must
            // happen before any of its buttons or fields call back here.
            publishSettingsWindow.ShowWindow(this);
            SetModalMode(true);
        }

        public override void HideWindow()
        {
            publishSettingsWindow.gameObject.SetActive(false);
            SetModalMode(false);

            base.HideWindow();
        }

        /// <summary>
        /// Keyboard shortcuts go through the window, so Esc and Return behave like its Cancel and
        /// Publish buttons.
        /// </summary>
        public override void OnEscKeyCode()
        {
            publishSettingsWindow.OnCancel();
        }

        public override void OnReturnKeyCode()
        {
            publishSettingsWindow.OnPublish();
        }

        public void OnPublishClick()
        {
            if (!Directory.Exists(SettingsData.DestPath))
            {
                Alert.ShowErrorMessage(Localization.Localize("Folder does not exist"));
                return;
            }
            // The name may not contain / \ : * ? " < > | + % ! @ or a newline anywhere, and it may
            // not end in whitespace or a dot. It also needs at least one character. For example,
            // "clip 1" passes while "clip." and "a+b" fail.
            if (!Regex.IsMatch(SettingsData.FileName, @"^[^\/\\:\*\?\""<>|\+%!@\n]*[^\/\\:\*\?\""<>|\+%!@\s\n\.]$"))
            {
                Alert.Build(AlertType.Simple).SetTitle("Attention").SetText("invalid characters in a filename").Display();
                return;
            }

            // The extension comes from a fresh ExporterToMP4, so the path checked here uses the
            // same extension the exporter writes.
            string videoFilePath = Path.Combine(SettingsData.DestPath,
                SettingsData.FileName + new ExporterToMP4().FileExtension);

            if (File.Exists(videoFilePath))
            {
                // Only the first button, labelled "Overwrite", starts the export. The other button
                // leaves the dialog open without publishing.
                Alert.Build(AlertType.YesNo).SetTitle("Attention").SetText("Video file already exsists. Do you want to replace it?")
                    .SetFirstButtonText("Overwrite").SetFirstButtonCallback(StartPublish)
                    .Display();
            }
            else
            {
                StartPublish();
            }
        }

        private void StartPublish()
        {
            // The dialog is hidden before the export starts. Export failures then show up as a
            // separate alert carrying the exporter's message.
            HideWindow();
            FindObjectOfType<VideoCreator>().StartExport(SettingsData, OnSuccessfulExport,
                delegate(string message)
                {
                    Alert.Build(AlertType.Simple).SetTitle("Attention").SetText(message).Display();
                });
        }

        public void OnCancelClick()
        {
            HideWindow();
        }

        public void OnChangeDirectoryClick()
        {
            var paths = StandaloneFileBrowser.OpenFolderPanel("Open folder", SettingsData.DestPath, false);

            // An empty or whitespace-only selection, such as a cancelled picker, keeps the old
            // folder and shows an alert.
            if ((paths.Length > 0) && !paths[0].Trim().Length.Equals(0))
            {
                SettingsData.DestPath = paths[0];
                // Saving the folder to PlayerPrefs lets the next PublishSettingsData start from
                // it.
                PlayerPrefs.SetString(PublishSettingsConstants.LAST_PUBLISH_PATH_KEY, paths[0]);
                publishSettingsWindow.SetDestinationFolderView(paths[0]);
            }
            else
            {
                Alert.Build(AlertType.Simple).SetTitle("Attention").SetText("There are no selected folders").Display();
            }
        }

        public void OnEndEditTitle(string value)
        {
            SettingsData.MetaTitle = value;
        }

        public void OnEndEditDescription(string value)
        {
            SettingsData.MetaDescription = value;
        }

        public void OnEndEditKeywords(string value)
        {
            SettingsData.MetaKeywords = value;
        }

        public void OnEndEditFileName(string value)
        {
            // A blank name is rejected and the field is reset to the stored name. A non-blank name
            // is stored untrimmed and only checked by the pattern at publish time.
            if (value.Trim().Length == 0)
            {
                publishSettingsWindow.SetFileName(SettingsData.FileName);
                Alert.Build(AlertType.Simple).SetTitle("Attention").SetText("Field with filename cannot be empty").Display();
            }
            else
            {
                SettingsData.FileName = value;
            }
        }

        public void OnEndEditVideoQuality(float value)
        {
            SettingsData.VideoQuality = value;
        }

        public void OnMetaEnableToggleChanged(bool value)
        {
            SettingsData.IsMetaEnabled = value;
        }
    }
}
