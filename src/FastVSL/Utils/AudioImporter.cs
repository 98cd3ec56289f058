/*
 * Lets the user pick one audio file and imports it. ShowDialog opens a file panel in the last used
 * audio folder, or Documents the first time, and returns false only when nothing was chosen.
 * ImportAudioFile remembers the folder, checks existence and extension, shows the optional
 * ActivityIndicator, then hands the file to the global or the current presentation's audio
 * manager. The result callback runs on the main thread, where the indicator is also hidden.
 */
using System;
using System.IO;
using System.Linq;

using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Alerts;
using FastVSL.UI.FullScreenProgressbar;

using JetBrains.Annotations;

using SFB;

using UnityEngine;
using Object = UnityEngine.Object;
using FastVSL;

namespace FastVSL.Utils
{
  public class AudioImporter
  {
    [CanBeNull]
    public FullScreenProgressbarController ActivityIndicator { private get; set; }

    public bool ShowDialog(bool globalAudio = true,
      [CanBeNull] Action<AudioFileDescription, Exception> resultCallback = null)
    {
      var dlgPath = PlayerPrefs.GetString("PathOfLastLoadedAudio",
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

      var selectedPaths = StandaloneFileBrowser.OpenFilePanel(
        "Select an audio",
        dlgPath,
        Constants.AudioFileTypeFilter,
        false);

      if (selectedPaths.Length <= 0 || string.IsNullOrEmpty(selectedPaths[0])) return false;

      ImportAudioFile(selectedPaths[0], globalAudio, resultCallback);
      return true;
    }

    private void ImportAudioFile(string audioFile, bool globalAudio,
      [CanBeNull] Action<AudioFileDescription, Exception> resultCallback)
    {
      // The folder is remembered even if the checks below then reject the file.
      PlayerPrefs.SetString("PathOfLastLoadedAudio", Path.GetDirectoryName(audioFile));

      if (!File.Exists(audioFile))
      {
        // A rejected file ends with an alert; resultCallback is not invoked and ShowDialog still
        // returns true.
        Alert.ShowErrorMessage("Incorrect file path");
        return;
      }

      if (!IsExtensionValid(audioFile))
      {
        Alert.ShowErrorMessage("The selected file is not audio");
        return;
      }

      if (ActivityIndicator != null)
      {
        ActivityIndicator.Show(true);
        ActivityIndicator.SetTranslucent(true);
      }

      var manager = globalAudio 
                    ? (IAudioManager)GlobalAudioManager.Instance
                    : Presentation.Current.AudioManager;

      manager.Import(
        new Uri(audioFile),
        (audioDesc, error) =>
        {
          // Errors are logged here and also passed on to resultCallback.
          if (error != null) Debug.LogException(error);

          TaskUtil.RunSafeInMainThread(() =>
          {
            if (resultCallback != null) resultCallback(audioDesc, error);

            if (ActivityIndicator != null) ActivityIndicator.Show(false);
          });
        });
    }

    private static bool IsExtensionValid([NotNull] string audioFile)
    {
      if (!Path.HasExtension(audioFile)) return false;

      // Lowercases the extension and drops its leading dot, so "Clip.MP3" is checked as "mp3".
      var extension = Path.GetExtension(audioFile).ToLower().Remove(0, 1);
      return Constants.SupportedExtentions.Contains(extension);
    }
  }
}
