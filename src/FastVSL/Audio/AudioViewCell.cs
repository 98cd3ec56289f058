/*
 * A reusable scroll-view cell that shows one audio track's name and a volume slider, and passes
 * volume changes and removal to Listener. While the slider is pressed, a popup shows the volume as
 * a percentage. Assigning Track syncs the slider with Listener detached, and redraws the name only
 * when the audio name differs.
 */
using System;
using FastVSL.Presentations;
using FastVSL.UI.Common.LoopScrollView;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.UI.TimelineBar;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.Audio
{
    public class AudioViewCell : MonoBehaviour, ILoopScrollViewCell, IAudioTrackCell
    {
        public IAudioCellListener Listener { private get; set; }

        /// <summary>
        /// Slider value at the start of a drag, so the end-of-drag report can carry the value from
        /// before the change.
        /// </summary>
        private float _backupVolumeValue;
        private VolumePopup _volumePopupInstance;
        private const string REUSE_IDENTIFIER = "AudioTrack";

        [SerializeField,FormerlySerializedAs("audioNameField")] private Text _audioNameField;
        [SerializeField] private VolumePopup _volumePopup;
        [SerializeField,FormerlySerializedAs("volumeSlider")] private Slider _volumeSlider;
        
        private const int _LENGTH_OF_THACK_NAME = 14;

        [UsedImplicitly]
	    public void OnValueChanged(float value)
        {
            // With no listener the popup is not updated either, which the Track setter relies on
            // while it moves the slider.
            if (Listener == null)
                return;
            Listener.VolumeWasChanged(this, value);
            if (_volumePopupInstance != null)
            {
                // Maps a slider value of 0 to 1 onto percent, so 0.35 shows 35.
                _volumePopupInstance.SetVolume(new PercentProgress(0, 100, value * 100));
            }
        }

        [UsedImplicitly]
        public void OnVolumeSliderBeginDrag()
        {
            _backupVolumeValue = _volumeSlider.value;
        }

        [UsedImplicitly]
        public void OnVolumeSliderEndDrag()
        {
            if (Mathf.Approximately(_volumeSlider.value, _backupVolumeValue) || Listener == null) 
                return;
            
            // Reported only when the drag changed the value, and with the old value rather than
            // the new one.
            Listener.VolumeEndChange(this, _backupVolumeValue);
        }

        [UsedImplicitly]
        public void PointerDownOnVolumeSlider()
        {
            if (_volumePopup == null)
                return;

            // A fresh popup is parented to this cell on each press; PointerUpOnVolumeSlider
            // destroys it.
            _volumePopupInstance = Instantiate(_volumePopup, transform);
            _volumePopupInstance.SetVolume(new PercentProgress(0, 100, _volumeSlider.value * 100));
        }

        [UsedImplicitly]
        public void PointerUpOnVolumeSlider()
        {
            if (_volumePopupInstance == null)
                return;

            Destroy(_volumePopupInstance.gameObject);
        }

        [UsedImplicitly]
        public void RemoveAudio()
        {
            if(Listener == null)
                return;

            Listener.RemoveTrack(this);
        }

        public Transform View { get { return transform; } }
        public string ReuseIdentifier { get { return REUSE_IDENTIFIER; } }
        public LoopScrollViewController Controller { get; set; }

        private string _trackName;
        private AudioTrack _track;
        public AudioTrack Track
        {
            get { return _track; }
            set
            {
                // Listener is detached while the slider is set, so OnValueChanged, if it runs,
                // returns early and reports nothing.
                if (!Mathf.Approximately(_volumeSlider.value,value.Volume))
                {
                    var tempListener = Listener;
                    Listener = null;
                    _volumeSlider.value = value.Volume;
                    Listener = tempListener;
                }
                
                // The same track object needs no further work, since the slider has already been
                // synced above.
                if(_track == value)
                    return;

                _track = value;
                var management = Presentation.Current.AudioManager;    
                var audioData = management.GetAudioDescription(_track.AudioIdentifier);
                // A reused cell whose new track has the same audio name keeps its text.
                if (string.Equals(_trackName, audioData.Name))
                    return;
                _trackName = audioData.Name;
                // Names of up to 13 characters show in full; longer ones keep 13 and add an
                // ellipsis, so "AmbientForest_01" shows as "AmbientForest…".
                _audioNameField.text = (_trackName.Length <= _LENGTH_OF_THACK_NAME - 1) ? _trackName : (_trackName.Substring(0, _LENGTH_OF_THACK_NAME - 1) + "…");
            }
        }
        
    }
}
