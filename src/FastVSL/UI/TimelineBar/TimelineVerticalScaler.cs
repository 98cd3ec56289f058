/*
 * Sets this object's preferred layout height from the current presentation's audio track count.
 * Track add and remove events only raise a flag, and LateUpdate applies the height at most once
 * per frame, so several track changes in one frame cause one layout change. OnEnable also raises
 * the flag, so tracks added while disabled are still counted.
 */
using FastVSL.Audio;
using FastVSL.Presentations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    /// <summary>
    /// Grows the timeline height by one cell per audio track, capped at three rows.
    /// </summary>
    public class TimelineVerticalScaler : MonoBehaviour
    {
        private const int _MAX_AUDIO_ROW_COUNT = 3;
        private const float _CELL_HEIGHT = 52;

        private bool _isRequireRefresh;

        private LayoutElement _layout;

        /// <summary>
        /// Looked up on first access and then cached in _layout.
        /// </summary>
        private LayoutElement Layout
        {
            get
            {
                if (_layout == null)
                {
                    _layout = GetComponent<LayoutElement>();
                }

                return _layout;
            }
        }

        private void OnEnable()
        {
            _isRequireRefresh = true;

            AudioTracksData tracksData = Presentation.Current.AudioTracks;
            tracksData.TrackWasAddedAction += DidAddTrack;
            tracksData.TrackWasRemovedAction += DidRemoveTrack;
        }

        private void OnDisable()
        {
            // Removes the handlers added in OnEnable, so a disabled scaler no longer raises its
            // flag.
            AudioTracksData tracksData = Presentation.Current.AudioTracks;
            tracksData.TrackWasAddedAction -= DidAddTrack;
            tracksData.TrackWasRemovedAction -= DidRemoveTrack;
        }

        private void LateUpdate()
        {
            if (!_isRequireRefresh)
            {
                return;
            }

            _isRequireRefresh = false;

            // minHeight is the base height without tracks: two tracks add 104 px, and five still
            // add only 156 px.
            Layout.preferredHeight = Layout.minHeight +
                                     _CELL_HEIGHT *
                                     Mathf.Min(Presentation.Current.AudioTracks.Count, _MAX_AUDIO_ROW_COUNT);
        }

        private void DidAddTrack(AudioTrack track)
        {
            _isRequireRefresh = true;
        }

        /// <summary>
        /// The index is not needed, because LateUpdate reads the new track count directly.
        /// </summary>
        private void DidRemoveTrack(AudioTrack track, int index)
        {
            _isRequireRefresh = true;
        }
    }
}
