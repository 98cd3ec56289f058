/*
 * Import callback that, when the import succeeded, reads the stored audio file's duration, creates
 * a track for it and, on the main thread, adds it through UndoController as a TrackAction.
 */
using System;

using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Presentations;

using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.Utils
{
  public static class AudioTrackHelper
  {
    public static void DidImportAudio(
      [CanBeNull] AudioFileDescription audioDesc,
      [CanBeNull] Exception error)
    {
      if (error != null) return;

      var audioInfo = new AudioInformation();
      var manager = Presentation.Current.AudioManager;
      AudioInfo.Instance.GetAudioInfo(manager.GetPath(audioDesc), audioInfo);
      var audioTrack = new AudioTrack(audioDesc.UniqueIdentifier, audioInfo.Duration);

      TaskUtil.RunSafeInMainThread(() =>
      {
        UndoController.Singleton.Execute(new TrackAction(audioTrack, Presentation.Current));
      });
    }

    private class TrackAction : TwoWayAction
    {
      [NotNull]
      private readonly AudioTrack _audioTrack;

      [NotNull]
      private readonly Presentation _presentation;

      public TrackAction([NotNull] AudioTrack audioTrack, [NotNull] Presentation presentation)
      {
        _audioTrack = audioTrack;
        _presentation = presentation;
      }

      public override void UpDo()
      {
        _presentation.AudioTracks.Add(_audioTrack);
        // Each change registers its own revert in CommitedActions.
        CommitedActions.Add(() => { _presentation.AudioTracks.Remove(_audioTrack); });

        // The presentation only grows: a track ending at 90 in a presentation of length 60 raises
        // the length to 90 and records a revert to 60, while one ending at 40 leaves it unchanged.
        var presentationLength = _audioTrack.BeginFrom + _audioTrack.Duration;
        var previousPresentationLength = _presentation.PresentationLength;
        if (presentationLength <= previousPresentationLength) return;

        _presentation.PresentationLength = presentationLength;
        CommitedActions.Add(() => { _presentation.PresentationLength = previousPresentationLength; });
      }
    }
  }
}
