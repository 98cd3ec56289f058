/*
 * Play builds one AudioSource per audio track on this object and drops the sources of tracks no
 * longer in the presentation. Update then moves the time forward by each frame's delta and starts
 * or stops each source by whether the time lies inside its track. Pause and setting CurrentTime
 * stop every source, and the next playing frame restarts them at the right offset.
 */
using System.Collections.Generic;
using System.Linq;
using FastVSL.Audio;
using FastVSL.Presentations;
using FastVSL.UI.Slides;
using UnityEngine;

namespace FastVSL.UI.TimelineBar
{
    /// <summary>
    /// The preview's clock: while playing, the time runs with the frames, the slides follow it (PreviewController)
    /// and each audio track plays while the time is inside it; the end of the presentation stops the preview.
    /// </summary>
    public class PreviewPlayer : MonoBehaviour
    {
        /// <summary>
        /// Seconds from the start of the presentation.
        /// </summary>
        private float _currentTime;
        /// <summary>
        /// Sources are kept across pauses and only rebuilt for tracks that appear or vanish between
        /// Play calls.
        /// </summary>
        private readonly Dictionary<AudioTrack, AudioSource> _trackSources = new Dictionary<AudioTrack, AudioSource>();

        public bool IsPlayedAndNotPaused { get; private set; }

        public float CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                // The sources are stopped so that Update, which only starts stopped sources, seeks
                // each one again to the new time.
                PreviewController.SetAnimationOn(value, IsPlayedAndNotPaused);
                StopTracks();
            }
        }

        public void Play()
        {
            IsPlayedAndNotPaused = true;
            PreviewController.SetAnimationOn(_currentTime, true);
            var manager = Presentation.Current.AudioManager;
            // ToList takes a copy of the keys first, because removing from the dictionary while
            // enumerating its Keys would throw.
            foreach (var removed in _trackSources.Keys.Except(Presentation.Current.AudioTracks.Items).ToList())
            {
                Destroy(_trackSources[removed]);
                _trackSources.Remove(removed);
            }
            foreach (var track in Presentation.Current.AudioTracks.Items)
            {
                if (_trackSources.ContainsKey(track))
                {
                    continue;
                }
                var source = gameObject.AddComponent<AudioSource>();
                _trackSources.Add(track, source);
                // The clip arrives in the callback; until then clip is null and Update skips this
                // track.
                CommonAudioManager.LoadStream(manager.GetAudioDescription(track.AudioIdentifier), item => source.clip = item.Clip);
            }
        }

        public void Pause()
        {
            IsPlayedAndNotPaused = false;
            PreviewController.Pause();
            StopTracks();
        }

        private void StopTracks()
        {
            foreach (var source in _trackSources.Values)
            {
                source.Stop();
            }
        }

        private void Update()
        {
            if (!IsPlayedAndNotPaused)
            {
                return;
            }
            // Example: with length 10, time 9.99 and delta 0.02, the frame would reach 10.01, so
            // the preview pauses, stops and rewinds to 0 instead of advancing.
            if (_currentTime + Time.deltaTime >= Presentation.Current.PresentationLength)
            {
                Pause();
                PreviewController.Stop();
                _currentTime = 0;
                return;
            }
            // Checked before the time advances: true when some installed slide starts in (current,
            // current + delta]. For example, time 4.98 with delta 0.04 catches a slide starting at
            // 5.0.
            var entered = SlidesManager.Instance.Collection.InstalledData.Any(slide => slide.StartTime > _currentTime && slide.StartTime <= _currentTime + Time.deltaTime);
            _currentTime += Time.deltaTime;
            PreviewController.SetAnimationOn(_currentTime, entered);
            foreach (var pair in _trackSources)
            {
                // Example: a track with BeginFrom 3 and Duration 5 at time 4.5 has offset 1.5 and
                // is inside, so it plays from 1.5 s. At time 8 the offset is 5, which is outside,
                // so it stops.
                var offset = _currentTime - pair.Key.BeginFrom;
                var inside = offset >= 0 && offset < pair.Key.Duration;
                // The isPlaying check keeps a running source from being seeked again every frame.
                if (inside && !pair.Value.isPlaying && pair.Value.clip != null)
                {
                    pair.Value.volume = pair.Key.Volume;
                    pair.Value.time = offset;
                    pair.Value.Play();
                }
                else if (!inside && pair.Value.isPlaying)
                {
                    pair.Value.Stop();
                }
            }
        }
    }
}
