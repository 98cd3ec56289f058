using System;
using FastVSL.UI.Common.LoopScrollView;
using FastVSL.UI.TimelineBar;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace FastVSL.Audio
{
	/// <summary>
	/// Track list , Overriding classes manages the archive sound files
	/// rewrite destruction of a series of methods to accomplish the task range
	/// </summary>
	public class PresentationAudioListViewController : AudioListViewController, IAudioCellListener
	{
		/// <summary>
		/// Loop list object component is connected, all audio track is added to the rest of the relevant event
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			// Subscriptions follow the enabled state; tracks added or removed while enabled are
			// handled in DidAddTrack and DidRemoveTrack.
			foreach (var track in AudioTracks.Items)
			{
				track.VolumeWasChangedAction += DidChangeVolume;
			}
		}

		/// <summary>
		/// Loop list object component is disabled, all audio track is removed from the rest of the relevant event
		/// </summary>
		protected override void OnDisable()
		{
			foreach (var track in AudioTracks.Items)
			{
				track.VolumeWasChangedAction -= DidChangeVolume;
			}
			base.OnDisable();
		}

		/// <summary>
		/// Any volume change, including one from undo or redo, refreshes all cells.
		/// </summary>
		private void DidChangeVolume([NotNull]AudioTrack track)
		{
			RefreshCells();
		}

		/// <summary>
		/// Called after a track is added; subscribes to its volume change event.
		/// </summary>
		/// <param name="track"></param>
		protected override void DidAddTrack(AudioTrack track)
		{
			base.DidAddTrack(track);
			track.VolumeWasChangedAction += DidChangeVolume;
		}

		/// <summary>
		/// Called after a track is removed; unsubscribes from its volume change event.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="index"></param>
		protected override void DidRemoveTrack(AudioTrack track, int index)
		{
			base.DidRemoveTrack(track, index);
			track.VolumeWasChangedAction -= DidChangeVolume;
		}

		/// <summary>
		/// Occurs when querying the track volume changes
		/// </summary>
		/// <param name="sender">The cell that raised the event.</param>
		/// <param name="value">The new volume</param>
		public void VolumeWasChanged(IAudioTrackCell sender, float value)
		{
			// Applied live while dragging without an undo step; only VolumeEndChange records one.
			sender.Track.Volume = value;
		}

		public void VolumeEndChange(IAudioTrackCell sender, float prevValue)
		{
			var track = sender.Track;
			// Captures the final volume now: redo sets it, and undo restores the value from before
			// the drag.
			var volume = track.Volume;

			UndoController.Singleton.ExecuteAction(() => track.Volume = volume, () => track.Volume = prevValue, null );
		}

		/// <summary>
		/// Delete query track
		/// </summary>
		/// <param name="sender">The cell that raised the event.</param>
		public void RemoveTrack(IAudioTrackCell sender)
		{
			var track = sender.Track;
			// Captured into locals so undo and redo act on this track and collection even after
			// the cell is reused.
			var tracksCollection = AudioTracks;
			UndoController.Singleton.ExecuteAction(() => tracksCollection.Remove(track), () => tracksCollection.Add(track), null);
		}

		/// <summary>
		/// generate row object 
		/// </summary>
		public override ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
		{
			var cell = base.ProvideCell(loopScroll, index);
			var audioCell = cell as AudioViewCell;
			if (audioCell != null)
			{
				// The loop scroll view reuses cells, so the listener is set every time a cell is
				// provided.
				audioCell.Listener = this;
			}
			return cell;
		}
	}
}
