using FastVSL.Presentations;
using FastVSL.UI.Common.LoopScrollView;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Audio
{
	/// <summary>
	/// A cell that shows one audio track.
	/// </summary>
	public interface IAudioTrackCell
	{
		AudioTrack Track { get; set; }
	}

	/// <summary>
	/// The owner of track cells: changes the volume live, records the end of a volume drag, removes a track.
	/// </summary>
	public interface IAudioCellListener
	{
		void VolumeWasChanged(IAudioTrackCell sender, float value);
		void VolumeEndChange(IAudioTrackCell sender, float prevValue);
		void RemoveTrack(IAudioTrackCell sender);
	}

	/// <summary>
	/// Shows the tracks of the current presentation as recycled cells made from the cell template, one a track,
	/// after the optional static row, which always takes index 0.
	/// </summary>
	public abstract class AudioListViewController : LoopScrollViewController, ILoopScrollViewDataSource
	{
		[SerializeField] private LoopScrollRect _managedScrollRect;
		[SerializeField] private GameObject _cellTemplate;
		[SerializeField] private StaticViewCell _staticViewCell;

		protected override LoopScrollRect ScrollRect { get { return _managedScrollRect; } }
		protected override ILoopScrollViewDataSource DataSource { get { return this; } }
		protected AudioTracksData AudioTracks { get { return Presentation.Current.AudioTracks; } }
		protected StaticViewCell StaticViewCell { get { return _staticViewCell; } }
		private int Offset { get { return _staticViewCell != null ? 1 : 0; } }

		protected virtual void OnEnable()
		{
			AudioTracks.TrackWasAddedAction += DidAddTrack;
			AudioTracks.TrackWasRemovedAction += DidRemoveTrack;
			SetCellCount(AudioTracks.Count + Offset);
		}

		protected virtual void OnDisable()
		{
			AudioTracks.TrackWasAddedAction -= DidAddTrack;
			AudioTracks.TrackWasRemovedAction -= DidRemoveTrack;
			ClearCells();
		}

		protected virtual void DidAddTrack(AudioTrack track)
		{
			SetCellCount(AudioTracks.Count + Offset);
			RefreshCells();
		}

		protected virtual void DidRemoveTrack(AudioTrack track, int index)
		{
			DidCellRemoved(index + Offset);
		}

		public virtual ILoopScrollViewCell ProvideCell(LoopScrollViewController loopScroll, int index)
		{
			if (index < Offset)
			{
				return _staticViewCell;
			}
			var cell = loopScroll.DequeueReusableCell(_cellTemplate.GetComponent<ILoopScrollViewCell>().ReuseIdentifier);
			return cell ?? Instantiate(_cellTemplate).GetComponent<ILoopScrollViewCell>();
		}

		public virtual void ProvideData(ILoopScrollViewCell sender, int index)
		{
			if (index >= Offset)
			{
				((IAudioTrackCell) sender).Track = AudioTracks[index - Offset];
			}
		}
	}

	/// <summary>
	/// The row that stays at the top of an audio list (the timeline's slide row).
	/// </summary>
	public class StaticViewCell : MonoBehaviour, ILoopScrollViewCell
	{
		public Transform View { get { return transform; } }
		public string ReuseIdentifier { get { return "StaticRow"; } }
		public LoopScrollViewController Controller { get; set; }
	}
}
