/*
 * Offers the actions that follow a finished export: opening the video or its folder through the
 * system shell, handing the path to the shared upload controllers, or queueing a Vimeo or Wistia
 * upload as a FileUploadStatus record in MainStorage. The path arrives through the export callback
 * assigned in Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using FastVSL.Core.Data;
using FastVSL.Models;
using FastVSL.UI.Alerts;
using FastVSL.UI.PublishSettings;
using FastVSL.Vidello;
using FastVSL.Youtube;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace FastVSL.UI.Publish
{
    public class PublishPanel : MonoBehaviour
    {
        public string PresentationVideoPath { get; set; }

        private void Start()
        {
            // A finished export hands its video to this panel.
            PublishSettingsController.Instance.OnSuccessfulExport = path => PresentationVideoPath = path;
        }

        [UsedImplicitly]
        public void OnOpenVideo()
        {
            // UseShellExecute makes the system open the file with its default application.
            Process.Start(new ProcessStartInfo(PresentationVideoPath) {UseShellExecute = true});
        }

        [UsedImplicitly]
        public void OnShowInFolder()
        {
            // GetDirectoryName yields null for a root or null path; an empty string is passed
            // instead.
            Process.Start(new ProcessStartInfo(Path.GetDirectoryName(PresentationVideoPath)??String.Empty) {UseShellExecute = true});
        }

        [UsedImplicitly]
        public void OnYoutube()
        {
            YoutubeController.sharedInstance.TryUploadVideo(PresentationVideoPath);
        }

        [UsedImplicitly]
        public void OnVidello()
        {
            VidelloController.sharedInstance.TryUploadVideo(PresentationVideoPath);
        }

        [UsedImplicitly]
        public void OnVimeo()
        {
			// Unavailable service: an alert is shown and no upload record is written.
			if (!Configuration.IsVimeoAvailable) 
			{
                Alert.Build(AlertType.Simple)
                     .SetTitle("Attention")
                     .SetText("For some reason, the Vimeo service is not available. Try again later.")
                     .Display ();
				return;
			}

            UploadVideo(FileUploadStatus.ProviderType.Vimeo);
        }

        [UsedImplicitly]
        public void OnWistia()
        {
			if (!Configuration.IsWistiaAvailable) 
			{
                Alert.Build(AlertType.Simple)
                     .SetTitle("Attention")
                     .SetText("For some reason, the Wistia service is not available. Try again later.")
                     .Display ();
				return;
			}
            UploadVideo(FileUploadStatus.ProviderType.Wistia);
        }

        private void UploadVideo(FileUploadStatus.ProviderType provider)
        {
            var container = Configuration.MainStorage;
            var status = new FileUploadStatus
            {
                Provider = provider,
                FullPath = PresentationVideoPath,
                Name = Path.GetFileNameWithoutExtension(PresentationVideoPath)
            };

            // A fresh GUID key makes each request its own record, even for the same video; e.g.
            // "/out/demo.mp4" is stored with Name "demo".
            container.Put(status, Guid.NewGuid().ToString());
        }
    }
}
