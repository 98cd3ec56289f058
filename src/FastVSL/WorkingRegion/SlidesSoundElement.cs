/*
 * One row in the slide sound list: it shows a sound's shortened name, a play toggle and a
 * transition toggle, and passes each user action to its IDelegate. The owner fills the row with
 * SetAudioInfo and drives its state with SetPlaying and SetInstalled; those calls update the
 * controls without reporting back through the delegate.
 */
using System;
using FastVSL.Models.Audio;
using FastVSL.Utils.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.WorkingRegion
{
	public class SlidesSoundElement : MonoBehaviour
	{
		/// <summary>
		/// Callbacks the owner gets when the user plays, stops, deletes or marks this row's sound;
		/// each receives this row.
		/// </summary>
		public interface IDelegate
		{
			void WillPlaySound( [NotNull] SlidesSoundElement element );
			void WillStopPlayback( [NotNull] SlidesSoundElement element );
			void WillDeleteSound( [NotNull] SlidesSoundElement element );
			void WillChangeTransitionAudio( [NotNull] SlidesSoundElement element, bool value );
		}

		private ScrollRect _scrollRect;

		[SerializeField]
		private Text _title;

		[SerializeField]
		private Toggle _presenteceToggle;

		[SerializeField]
		private Toggle _playToggle;

		[SerializeField]
		private Image _playIcon;

		[CanBeNull] public IDelegate Delegate { private get; set; }

		public AudioFileDescription AudioDescription { get; private set; }

		/// <summary>
		/// Changing Toggle.isOn raises its value-changed event, so Delegate is cleared around the
		/// change; if that event is routed to TransitionToggleValueChanged, it sees a null delegate
		/// and the programmatic change is not reported as a user action. A null toggle or an
		/// unchanged value returns early.
		/// </summary>
		public void SetInstalled( bool installed )
		{
			if( _presenteceToggle == null || _presenteceToggle.isOn == installed )
			{
				return;
			}

			var temporaryDelegate = Delegate;
			Delegate = null;

			_presenteceToggle.isOn = installed;

			Delegate = temporaryDelegate;
		}

		public void SetPlaying( bool value )
		{
			// The play icon is hidden while the row is playing and shown again when it stops.
			_playToggle.isOn = value;
			_playIcon.enabled = !value;
		}

		[UsedImplicitly]
		public void OnPlay( bool state )
		{
			if( state )
			{
				Delegate.WillPlaySound( this );
			}
			else
			{
				Delegate.WillStopPlayback( this );
			}
		}

		[UsedImplicitly]
		public void TransitionToggleValueChanged( bool value )
		{
			if( Delegate != null )
			{
				Delegate.WillChangeTransitionAudio( this, value );
			}
		}

		public void SetAudioInfo( AudioFileDescription audioDesc )
		{
			AudioDescription = audioDesc;
			// The displayed name is shortened with a limit of 35; AudioDescription keeps the full
			// description.
			_title.text = TextUtils.GetShortFormatText( audioDesc.Name, 35 );
		}

		[UsedImplicitly]
		public void RemoveAudio()
		{
			Delegate.WillDeleteSound( this );
		}
	}
}
