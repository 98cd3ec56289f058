/*
 * Keeps the audio list UI and the timeline playlist in step with the presentation's audio tracks.
 * Awake builds a cell for each stored track whose file the audio manager still describes. While
 * the panel is enabled it listens to that manager. DidAdd creates a track with default values,
 * stores it, records an undo step and queues AddAudio. DidRemove tears down the matching bar and
 * drops the track. Both AddAudio and DidRemove wrap their UI changes in
 * ConfigurePlaylistPanel(true) then ConfigurePlaylistPanel(false), and call ConfigurePanel, which
 * turns layout fitting off once the list holds itemsCount active cells.
 */
using System.Collections.Generic;
using FastVSL.Audio;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using FastVSL.Timeline;
using FastVSL.UI.Slides;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using AudioFileDescr = FastVSL.Models.Audio.AudioFileDescription;

namespace FastVSL.Audio
{
    public class AudioTracksPanel : MonoBehaviour, IAudioManagerListener
    {
        /// <summary>
        /// Holds the most recently awakened panel; nothing here clears it when that panel is
        /// destroyed.
        /// </summary>
        public static AudioTracksPanel Instance;

        /// <summary>
        /// Prefab that AddAudio clones under parentForAudioItems, once for each track shown.
        /// </summary>
        [SerializeField] private AudioCell audioCellTemplate;

        /// <summary>
        /// Количество козможных для одновременного номещения элементов.
        /// </summary>
        [SerializeField] private int itemsCount = 3;

        /// <summary>
        /// Arise parent for items.
        /// </summary>
        [SerializeField] private Transform parentForAudioItems;

        [SerializeField] private VerticalLayoutGroup patternsVerticalLayout;

        /// <summary>
        /// Owns the timeline's audio bar cells; AddAudio registers each new cell here and DidRemove
        /// looks cells up by track.
        /// </summary>
        [SerializeField] private FastVSL.UI.TimelineBar.PlaylistPanel playListPanel;

        [SerializeField] private VerticalLayoutGroup playlistVerticalLayout;

        [SerializeField] private ContentSizeFitter sizeFitterForPatterns;

        /// <summary>
        /// Размер подгоняющих элементов для плей-листа и паттерна.
        /// </summary>
        [SerializeField] private ContentSizeFitter sizeFitterForPlaylist;

        [SerializeField] private Button speechRecognitionButton;

        /// <summary>
        /// Add the specified manager and audioDesc.
        /// </summary>
        /// <param name="manager">Manager.</param>
        /// <param name="audioDesc">Audio desc.</param>
        public void DidAdd(IAudioManager manager, AudioFileDescr audioDesc)
        {
            var audioInfo = new AudioInformation();
            // Fills audioInfo in place; only its Duration is used, as the new track's length.
            AudioInfo.Instance.GetAudioInfo(manager.GetPath(audioDesc), audioInfo);

            // New tracks start at the beginning of the timeline at full volume (1).
            var audioTrack = new AudioTrack
            {
                BeginFrom = 0,
                Duration = audioInfo.Duration,
                Uid = audioDesc.UniqueIdentifier,
                Volume = 1
            };
            // The track is stored before any UI exists for it, so the list can hold it while the
            // queued AddAudio has not yet run.
            Presentation.Current.AudioTracks.Items.Add(audioTrack);
            // Undo-only entry, since redo is null. If the track is still present it is removed
            // through the audio manager. If it is already gone, the step calls Undo again, so this
            // entry is passed over and the previous one runs instead.
            UndoController.Singleton.Add(() =>
            {
                if (Presentation.Current.AudioTracks.Items.Contains(audioTrack))
                {
                    Presentation.Current.AudioManager.RemoveAudioByUniqueIdentifier(audioTrack);
                }
                else
                {
                    UndoController.Singleton.Undo();
                }
            }, null);

            // AddAudio instantiates Unity objects, so it is queued through
            // TaskUtil.RunInMainThread instead of being called here directly.
            TaskUtil.RunInMainThread(() => AddAudio(audioDesc, audioTrack));
        }

        /// <summary>
        /// Raises the did remove event.
        /// </summary>
        /// <param name="manager">Manager.</param>
        /// <param name="audioDesc">Audio desc.</param>
        /// <param name="track">Track.</param>
        public void DidRemove(IAudioManager manager, AudioFileDescr audioDesc, AudioTrack track = null)
        {
            // A removal without a track leaves both the UI and the track list untouched.
            if (track == null)
            {
                return;
            }

            var audioBarCell = playListPanel.GetAudioBarCell(track);
            // With no bar for this track, only the list entry is removed below.
            if (audioBarCell != null)
            {
                ConfigurePlaylistPanel(true);
                ConfigurePlaylistPanel(false);

                // Runs before the cell is destroyed, so the active count still includes the cell
                // being removed.
                ConfigurePanel();

                playListPanel.RemoveAudioItem(audioBarCell);

                audioBarCell.Cell.DestroyAudioBar();
            }
            // Runs whether or not a bar was found for the track.
            Presentation.Current.AudioTracks.Items.Remove(track);
        }
        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            var audioManager = Presentation.Current.AudioManager;
            var audioTracks = Presentation.Current.AudioTracks.Items;
            // Rebuilds cells for tracks already saved in the presentation. Tracks with an empty
            // Uid, or whose description the manager no longer returns, get no cell but stay in the
            // list.
            foreach (var audioTrack in audioTracks)
            {
                if (!string.IsNullOrEmpty(audioTrack.Uid))
                {
                    var audioDescription = audioManager.GetAudioDescription(audioTrack.Uid);
                    if (audioDescription != null)
                    {
                        AddAudio(audioDescription, audioTrack);
                    }
                }
            }
        }

        private void AddAudio([NotNull] AudioFileDescr audioDesc, [NotNull] AudioTrack track)
        {
            // Runs before the new cell exists, so it counts only existing cells. For example, with
            // itemsCount 3 and two cells, fitting stays on while the third is added.
            ConfigurePanel();

            ConfigurePlaylistPanel(true);

            var cell = Instantiate(audioCellTemplate, parentForAudioItems);
            cell.SetData(audioDesc, track);

            playListPanel.AddAudioItem(audioDesc, cell, track.BeginFrom);

            ConfigurePlaylistPanel(false);
            // Recomputed on every add from the stored track count.
            speechRecognitionButton.interactable = (Presentation.Current.AudioTracks.Items.Count > 0);
        }

        /// <summary>
        /// Configures the playlist panel.
        /// </summary>
        public void ConfigurePlaylistPanel(bool state)
        {
            // true is applied at once. false is started as a coroutine owned by this panel, so it
            // stops if this panel's GameObject is deactivated or destroyed.
            if (state)
            {
                playListPanel.ConfigurePanel(true);
            }
            else
            {
                StartCoroutine(playListPanel.ConfigurePanelWithDelay(false));
            }
        }

        /// <summary>
        /// Configures the panel.
        /// </summary>
        public void ConfigurePanel()
        {
            var count = 0;
            // Only active cells count; inactive children under parentForAudioItems are ignored.
            for (int i = 0; i < parentForAudioItems.childCount; i++)
            {
                if (parentForAudioItems.GetChild(i).gameObject.activeInHierarchy)
                {
                    count++;
                }
            }
            // For example, with itemsCount 3, two active cells keep the size fitters and the
            // pattern layout on, while three or more turn them off.
            if (count >= itemsCount)
            {
                SetStateComponents(false);
            }
            else
            {
                SetStateComponents(true);
            }

            // Rebuilds the canvases now, so the fitter change takes effect in this frame instead
            // of at the next canvas update.
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Sets the state components.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        public void SetStateComponents(bool state)
        {
            sizeFitterForPatterns.enabled = state;
            sizeFitterForPlaylist.enabled = state;
            patternsVerticalLayout.enabled = state;
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        void OnEnable()
        {
            // Pairs with OnDisable, so the panel is registered with the audio manager only while
            // it is enabled.
            Presentation.Current.AudioManager.AddListener(this);
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        void OnDisable()
        {
            Presentation.Current.AudioManager.RemoveListener(this);
        }
    }
}
