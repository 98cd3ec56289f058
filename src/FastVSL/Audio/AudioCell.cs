using System.Collections;
using FastVSL.Audio;
using FastVSL.UI;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FastVSL.Models.Audio;

namespace FastVSL.Audio
{
    /// <summary>
    /// One row in the audio tracks list: shows a track's name and volume slider, keeps the track's
    /// volume and its timeline bar's AudioSource in step, and records volume changes and removal
    /// for undo.
    /// </summary>
    public class AudioCell : MonoBehaviour
    {
        private FastVSL.UI.TimelineBar.AudioBarCell _audioBarItem;

        private Transform _audioBarParent;

        [SerializeField] [FormerlySerializedAs("audioNameField")]
        private Text _audioNameField;

        private float _backupVolumeValue;

        /// <summary>
        /// Всплывающее окно громкости.
        /// </summary>
        [SerializeField]
        private VolumePopup _volumePopup;

        private VolumePopup _volumePopupInstance;

        /// <summary>
        /// Ползунок громкости.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("volumeSlider")]
        private Slider _volumeSlider;

        /// <summary>
        /// Длина имени аудиодорожки.
        /// </summary>
        private const int _LENGTH_OF_THACK_NAME = 14;

        public FastVSL.UI.TimelineBar.AudioBarCell AudioBarItem
        {
            private get { return _audioBarItem; }
            // AudioSource volume is set from CurrentAudioTrack, so SetData must run before this
            // setter or the bar plays at the default track's volume.
            set
            {
                _audioBarItem = value;
                _audioBarItem.AudioSource.volume = CurrentAudioTrack.Volume;
            }
        }

        public AudioTrack CurrentAudioTrack { get; private set; }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake() => CurrentAudioTrack = new AudioTrack();

        /// <summary>
        /// Updates the name of the audio.
        /// </summary>
        /// <param name="description">Name.</param>
        private void UpdateAudioName([NotNull] AudioFileDescription description)
        {
            // Names longer than 11 characters (14 - 3) are cut to 11 and "..." is added, so the
            // shown text is never longer than 14.
            _audioNameField.text = description.Name.Length <= _LENGTH_OF_THACK_NAME - 3
                ? description.Name
                : description.Name.Substring(0, _LENGTH_OF_THACK_NAME - 3) + "...";
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="description">Description.</param>
        /// <param name="audioTrack">Audio track.</param>
        public void SetData([NotNull] AudioFileDescription description, [NotNull] AudioTrack audioTrack)
        {
            CurrentAudioTrack = audioTrack;
            // Setting the slider value may raise OnValueChanged, which writes the same volume back
            // into the track just assigned.
            _volumeSlider.value = audioTrack.Volume;
            UpdateAudioName(description);
        }

        /// <summary>
        /// Ons the value changed.
        /// </summary>
        /// <param name="value">Value.</param>
        [UsedImplicitly]
        public void OnValueChanged(float value)
        {
            CurrentAudioTrack.Volume = value;

            if (AudioBarItem != null)
            {
                AudioBarItem.AudioSource.volume = value;
            }

            if (_volumePopupInstance != null)
            {
                _volumePopupInstance.SetVolume(new FullScreenProgressbar.PercentProgress(0f, 100f,
                    CurrentAudioTrack.Volume * 100));
            }
        }

        [UsedImplicitly]
        public void OnVolumeSliderBeginDrag() =>
            _backupVolumeValue = CurrentAudioTrack.Volume;

        [UsedImplicitly]
        public void OnVolumeSliderEndDrag()
        {
            // The drag has already written its final value into the track through OnValueChanged,
            // so the current volume is the redo value and the value saved at drag start is the
            // undo value.
            var newVolume = CurrentAudioTrack.Volume;
            // Copied into a local so this undo keeps its own drag's start value after later drags
            // overwrite the field.
            var oldVolume = _backupVolumeValue;
            var redoAction = new UnityEngine.Events.UnityAction(() =>
            {
                CurrentAudioTrack.Volume = newVolume;
                AudioBarItem.AudioSource.volume = newVolume;
                _volumeSlider.value = newVolume;
            });
            // Both actions dereference AudioBarItem, so undo or redo needs the bar cell to have
            // been assigned.
            UndoController.Singleton.Add(() =>
            {
                CurrentAudioTrack.Volume = oldVolume;
                AudioBarItem.AudioSource.volume = oldVolume;
                _volumeSlider.value = oldVolume;
            } , redoAction);
        }

        /// <summary>
        /// Pointers the down on volume slider.
        /// </summary>
        [UsedImplicitly]
        public void PointerDownOnVolumeSlider()
        {
            if (_volumePopup != null)
            {
                // A new popup is created on every press; PointerUpOnVolumeSlider destroys it
                // again.
                _volumePopupInstance = Instantiate(_volumePopup, transform);

                _volumePopupInstance.SetVolume(new FullScreenProgressbar.PercentProgress(0f, 100f,
                    CurrentAudioTrack.Volume * 100));
            }
        }

        /// <summary>
        /// Pointers the up on volume slider.
        /// </summary>
        [UsedImplicitly]
        public void PointerUpOnVolumeSlider() =>
            Destroy(_volumePopupInstance.gameObject);

        /// <summary>
        /// Removes the audio.
        /// </summary>
        [UsedImplicitly]
        public void RemoveAudio()
        {
            // Redo removes the track again only if it is still in the presentation; otherwise it
            // moves one step further in the undo history.
            UndoController.Singleton.Add(null, () =>
            {
                if (FastVSL.Presentations.Presentation.Current.AudioTracks.Items.Contains(CurrentAudioTrack))
                {
                    FastVSL.Presentations.Presentation.Current
                            .AudioManager.RemoveAudioByUniqueIdentifier(CurrentAudioTrack);
                }
                else
                {
                    UndoController.Singleton.Redo();
                }
            });
            // Removal goes through the audio manager, which notifies listeners such as
            // AudioTracksPanel.DidRemove to clear up the bar and the list entry.
            FastVSL.Presentations.Presentation.Current.AudioManager.RemoveAudioByUniqueIdentifier(CurrentAudioTrack);
        }

        /// <summary>
        /// Sets the audio bar parent.
        /// </summary>
        /// <param name="audioBarParent">Audio bar parent.</param>
        public void SetAudioBarParent(Transform audioBarParent) =>
            _audioBarParent = audioBarParent;

        /// <summary>
        /// Destroies the audio bar.
        /// </summary>
        public void DestroyAudioBar() =>
            StartCoroutine(DestroyAudioBarCoroutine());

        /// <summary>
        /// Destroies the audio bar coroutine.
        /// </summary>
        /// <returns>The audio bar coroutine.</returns>
        private IEnumerator DestroyAudioBarCoroutine()
        {
            if (AudioBarItem)
            {
                // The bar's parent object is destroyed, not just the bar, so its whole container
                // leaves the timeline.
                Destroy(AudioBarItem.transform.parent.gameObject);
            }

            // After a short wait the bar container is moved back to its origin once the destroyed
            // objects are gone.
            yield return new WaitForSeconds(0.1f);

            if (_audioBarParent != null)
            {
                _audioBarParent.localPosition = Vector3.zero;
            }

            // The cell is destroyed last: destroying it stops this coroutine, so the reset above
            // must run first.
            Destroy(gameObject);

            yield return null;
        }
    }
}
