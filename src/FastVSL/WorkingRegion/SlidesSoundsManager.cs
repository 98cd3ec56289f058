/*
 * Lists the available sounds as SlidesSoundElement rows keyed by UniqueIdentifier, plays them one
 * at a time through a single AudioSource, and lets the user set a slide's transition sound. On
 * enable it builds rows from the global audio manager plus any presentation sound used by a slide,
 * then listens for slide selection and global additions and removals; on disable it undoes all of
 * that. Rows call back through IDelegate, and transition changes and removals are wrapped in
 * undoable TwoWayAction subclasses. Those actions change SlideData.TransitionAudioId, register
 * reverse steps in CommitedActions, and call UpdateTransitionsToggle so the checked row matches
 * the selected slide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using FastVSL.Audio;
using FastVSL.Internationalization;
using FastVSL.Models.Audio;
using FastVSL.UI;
using FastVSL.UI.FullScreenProgressbar;
using FastVSL.UI.Slides;
using FastVSL.Utils;

namespace FastVSL.WorkingRegion
{
	[RequireComponent( typeof(LayoutElement) )]
	public class SlidesSoundsManager : MonoBehaviour, SlidesSoundElement.IDelegate, IAudioManagerListener
	{
		/// <summary>
		/// Volume captured when a slider drag begins; OnVolumeSliderEndDrag uses it as the undo
		/// value.
		/// </summary>
		private float _previousVolumeLevel;

		private readonly AudioImporter _audioImporter = new AudioImporter();

		/// <summary>
		/// One row per UniqueIdentifier. Dictionary.Add throws on a duplicate key, so DidAdd,
		/// OnEnable's second loop and AudioAction check GetAudioById before adding.
		/// </summary>
		private readonly IDictionary<String, SlidesSoundElement> _soundElementsList =
			new Dictionary<String, SlidesSoundElement>();

		[SerializeField]
		private AudioSource _audioSource;

		[SerializeField]
		private AccordionElement _accordionElement;

		[SerializeField]
		private Transform _content;

		[SerializeField]
		private GameObject _elementPrefab;

		[SerializeField]
		private Slider _volumeSlider;

		[SerializeField]
		private FullScreenProgressbarController _activityIndicator;

		/// <summary>
		/// The row whose play toggle is on; at most one row is marked playing at a time.
		/// </summary>
		[CanBeNull] private SlidesSoundElement _playingSoundElement;

		private LayoutElement _layoutElementOfItems;

		public void DidAdd( IAudioManager manager, AudioFileDescription audioDesc )
		{
			// Listener callbacks may arrive off the main thread, and Unity objects may only be
			// created on it.
			// A sound already listed from the presentation's manager keeps its row.
			TaskUtil.RunInMainThread( () =>
			{
				if( GetAudioById( audioDesc.UniqueIdentifier ) == null )
				{
					AddSoundToList( audioDesc );
				}
			} );
		}

		public void DidRemove( IAudioManager manager, AudioFileDescription audioDesc )
		{
			// The removal is run as an undoable action, so slides that used the sound and its row
			// can be restored.
			UndoController.Singleton.Execute(
				new RemoveAudioAction( this, audioDesc, SlidesManager.Instance.Collection ) );
		}

		private void Awake()
		{
			_layoutElementOfItems = gameObject.GetComponent<LayoutElement>();

			// Matches the 0 to 1 range of AudioSource.volume, which the slider writes directly.
			_volumeSlider.minValue = 0;
			_volumeSlider.maxValue = 1;

			_audioImporter.ActivityIndicator = _activityIndicator;
		}

		private void DidChangeSlide( SlideEvent slideEvent )
		{
			// Only a newly selected slide changes which toggle is checked; deselection events are
			// ignored.
			if( !slideEvent.IsSlideBecameSelected )
			{
				return;
			}

			Setup();
		}

		/// <summary>
		/// Unchecks every row, then checks the one for the selected slide's transition sound; an id
		/// with no row leaves all rows unchecked.
		/// </summary>
		private void Setup()
		{
			ResetToggles();

			var transitionAudioId = SlidesManager.Instance.SelectedSlideData.TransitionAudioId;
			
			if( !string.IsNullOrEmpty( transitionAudioId ) )
			{
				SetTransitionToggle( transitionAudioId );
			}
		}

		/// <summary>
		/// The new row reports to this manager. The returned transform lets RemoveAudioAction's
		/// undo put a recreated row back at its old position.
		/// </summary>
		private Transform AddSoundToList( AudioFileDescription audioDesc )
		{
			EnableAutoLayouts();

			var instance = Instantiate( _elementPrefab );
			instance.transform.SetParent( _content, false );

			var element = instance.GetComponent<SlidesSoundElement>();
			element.Delegate = this;
			element.SetAudioInfo( audioDesc );
			_soundElementsList.Add( audioDesc.UniqueIdentifier, element );

			return instance.transform;
		}

		[UsedImplicitly]
		public void LoadSound()
		{
			_audioImporter.ShowDialog( true, null );
		}

		[UsedImplicitly]
		public void OnVolumeSliderChange( float volumeValue )
		{
			// While dragging, the value is applied live to the preview source and the
			// AudioController; it is stored in the presentation only when the drag ends.
			_audioSource.volume = volumeValue;

			AudioController.Instance.SetVolumeLevel( volumeValue );
		}

		[UsedImplicitly]
		public void OnVolumeSliderBeginDrag()
		{
			_previousVolumeLevel = _audioSource.volume;
		}

		[UsedImplicitly]
		public void OnVolumeSliderEndDrag()
		{
			// The final value is read back from the AudioController, and both closures capture
			// locals, so later drags don't change them. Example: a drag from 0.8 to 0.3 stores 0.8
			// at begin and reads 0.3 here; undo writes 0.8 back to the controller, presentation,
			// slider and source.
			var volume = AudioController.Instance.GetVolumeLevel();

			UnityAction action = () =>
			{
				AudioController.Instance.SetVolumeLevel( volume );
				Presentation.Current.SoundsVolume = volume;
				_volumeSlider.value = volume;

				if( _audioSource != null )
				{
					_audioSource.volume = volume;
				}
			};

			var previousVolume = _previousVolumeLevel;
			UnityAction undo = () =>
			{
				AudioController.Instance.SetVolumeLevel( previousVolume );
				Presentation.Current.SoundsVolume = previousVolume;
				_volumeSlider.value = previousVolume;

				if( _audioSource != null )
				{
					_audioSource.volume = previousVolume;
				}
			};

			// The pair is registered, then the action is run once here to commit the new volume to
			// the presentation.
			UndoController.Singleton.Add( undo, action );

			action();
		}

		private void ResetToggles()
		{
			// SetInstalled suppresses the row's delegate, so this reset records no undo actions.
			foreach( var pair in _soundElementsList )
			{
				pair.Value.SetInstalled( false );
			}
		}

		private void SetTransitionToggle( string audioId )
		{
			var element = GetAudioById( audioId );

			if( element != null )
			{
				element.SetInstalled( true );
			}
		}

		[CanBeNull]
		private SlidesSoundElement GetAudioById( string uid )
		{
			return !_soundElementsList.ContainsKey( uid ) ? null : _soundElementsList[uid];
		}

		/// <summary>
		/// Called by name through Invoke once a clip's length has elapsed; it puts the playing
		/// row's button back to stopped. Renaming the method would silently break that string call.
		/// </summary>
		private void UpdatePlaybackState()
		{
			if( _playingSoundElement == null )
			{
				return;
			}

			_playingSoundElement.SetPlaying( false );
			_playingSoundElement = null;
		}

		private void UpdateTransitionsToggle()
		{
			// Rechecks toggles from the slide data: only the row whose key ordinally equals the
			// selected slide's transition id is checked, and a null id unchecks them all. Used by
			// the undo actions after they change ids.
			var uid = SlidesManager.Instance.SelectedSlideData.TransitionAudioId;

			foreach( var pair in _soundElementsList )
			{
				var currSoundElement = pair.Value;
				currSoundElement.SetInstalled( (uid != null) && (string.Compare( pair.Key, uid, StringComparison.Ordinal ) == 0));
			}
		}

		private void EnableAutoLayouts()
		{
			// A preferredHeight of -1 turns off the LayoutElement's height override so the list
			// can grow with its rows; a collapsed accordion keeps its height.
			if( _accordionElement.isOn )
			{
				_layoutElementOfItems.preferredHeight = -1;
			}
		}

		private void OnEnable()
		{
			// Each presentation load sets the slider, the preview source and the undo baseline to
			// the presentation's stored volume.
			Presentation.Current.AddLoadListener( presentation =>
			{
				_previousVolumeLevel = _volumeSlider.value = _audioSource.volume =
					presentation.SoundsVolume;
			} );

			// Global sounds are listed first, then presentation sounds that are not listed yet and
			// are used as a transition on at least one slide.
			foreach( var desc in GlobalAudioManager.Instance.GetAllDescriptions() )
			{
				AddSoundToList( desc );
			}

			foreach( var desc in Presentation.Current.AudioManager.GetAllDescriptions() )
			{
				if( GetAudioById( desc.UniqueIdentifier ) == null && IsUsed( desc ) )
				{
					AddSoundToList( desc );
				}
			}

			// Setup reads the selected slide's data, so it runs only when the collection has
			// slides.
			if( SlidesManager.Instance.Collection.Count > 0 )
			{
				Setup();
			}

			SlidesManager.OnSlideEvent += DidChangeSlide;
			GlobalAudioManager.Instance.AddListener( this );
		}

		/// <summary>
		/// True when any slide's transition id equals the description's id.
		/// </summary>
		private static bool IsUsed( [NotNull] AudioFileDescription audioDesc )
		{
			return SlidesManager.Instance.Collection.OrderedData.Any(
				data => string.Equals( data.TransitionAudioId, audioDesc.UniqueIdentifier ) );
		}

		/// <summary>
		/// Rows are destroyed and the dictionary cleared, so the next OnEnable can rebuild without
		/// duplicate keys.
		/// </summary>
		private void OnDisable()
		{
			GlobalAudioManager.Instance.RemoveListener( this );
			SlidesManager.OnSlideEvent -= DidChangeSlide;

			if( _playingSoundElement != null )
			{
				_playingSoundElement.SetPlaying( false );
				_playingSoundElement = null;
			}

			if( _audioSource.clip != null )
			{
				_audioSource.Stop();
				_audioSource.clip = null;
			}

			foreach( var pair in _soundElementsList )
			{
				Destroy( pair.Value.gameObject );
			}

			_soundElementsList.Clear();
		}

		/// <summary>
		/// The row is marked at once, but the clip loads through a callback; the callback ignores a
		/// result if playback was stopped or moved to another row in the meantime. Example: the
		/// user plays A and then B before A loads; A's callback sees B's id, which differs, and
		/// returns.
		/// </summary>
		public void WillPlaySound( SlidesSoundElement element )
		{
			if( _playingSoundElement != null )
			{
				_playingSoundElement.SetPlaying( false );
			}

			_playingSoundElement = element;
			_playingSoundElement.SetPlaying( true );

			CommonAudioManager.LoadStream( element.AudioDescription, item =>
			{
				if( (_playingSoundElement == null) || (item.Clip == null) ||
				    !_playingSoundElement.AudioDescription.UniqueIdentifier.Equals(
					    item.AudioDescription.UniqueIdentifier ) )
				{
					return;
				}

				var audioClip = item.Clip;

				_audioSource.clip = audioClip;
				_audioSource.Play();

				// Drops the reset scheduled for an earlier clip, so it can't mark the new clip
				// stopped too soon.
				CancelInvoke( "UpdatePlaybackState" );
				Invoke( "UpdatePlaybackState", audioClip.length );
			} );
		}

		public void WillStopPlayback( SlidesSoundElement element )
		{
			// Only the row that is marked playing can stop playback; a stop from any other row is
			// ignored.
			if( _playingSoundElement != element )
			{
				return;
			}

			_playingSoundElement.SetPlaying( false );
			_playingSoundElement = null;

			if( _audioSource.clip == null )
			{
				return;
			}

			_audioSource.Stop();
			_audioSource.clip = null;
		}

		public void WillDeleteSound( SlidesSoundElement element )
		{
			// Only the global manager is told to remove the sound; this method leaves the row and
			// the slides alone.
			var audioDesc = element.AudioDescription;

			GlobalAudioManager.Instance.Remove( audioDesc );
		}

		public void WillChangeTransitionAudio( SlidesSoundElement element, bool value )
		{
			// Unchecking passes null, which clears the transition. In bulk mode every slide in the
			// collection gets the change; otherwise only the selected slide does.
			var desc = value ? element.AudioDescription : null;

			var slidesManager = SlidesManager.Instance;
			var controller = UndoController.Singleton;

			TwoWayAction transitionAction = slidesManager.BulkAction
				? new BulkAudioAction( this, desc, slidesManager.Collection )
				: new AudioAction( this, desc, slidesManager.SelectedSlideData );

			controller.Execute( transitionAction );
		}
		
		/// <summary>
		/// Base for the transition actions. It captures Presentation.Current when the action is
		/// made, so a redo targets the same presentation, and UpDo adds the chosen sound to that
		/// presentation's audio manager.
		/// </summary>
		private abstract class BaseAudioAction : TwoWayAction
		{
			[NotNull]
			private readonly Presentation _presentation;

			[CanBeNull]
			protected readonly AudioFileDescription AudioDescription;

			[CanBeNull]
			protected readonly SlidesSoundsManager Parent;

			protected BaseAudioAction( [CanBeNull] SlidesSoundsManager parent, AudioFileDescription audioDescription )
			{
				Parent = parent;
				AudioDescription = audioDescription;
				_presentation = Presentation.Current;
			}

			public override void UpDo()
			{
				if( AudioDescription != null )
				{
					_presentation.AudioManager.Add( AudioDescription );
				}
			}

			/// <summary>
			/// After the base undo, the toggles are rechecked from the restored slide data.
			/// </summary>
			public override void UnDo()
			{
				base.UnDo();
				if( Parent != null )
				{
					Parent.UpdateTransitionsToggle();
				}
			}
		}

		/// <summary>
		/// Sets the transition sound of one slide, and adds a row if the sound has none.
		/// </summary>
		private sealed class AudioAction : BaseAudioAction
		{
			[NotNull]
			private readonly SlideData _slideData;

			public AudioAction( [CanBeNull] SlidesSoundsManager parent, AudioFileDescription audioDescription,
				[NotNull] SlideData data ) : base( parent, audioDescription )
			{
				_slideData = data;
			}

			public override void UpDo()
			{
				base.UpDo();
				
				string audioId = AudioDescription == null ? null : AudioDescription.UniqueIdentifier;
				string oldAudioId = _slideData.TransitionAudioId;

				// An unchanged id records no reverse steps and causes no refresh.
				if( string.Equals( audioId, oldAudioId ) )
				{
					return;
				}

				// The reverse step holds the old id and is registered before the slide is changed.
				CommitedActions.Add( () =>
				{
					_slideData.TransitionAudioId = oldAudioId;
					SlidesManager.Instance.ForceUpdateSlide( _slideData );
				} );

				_slideData.TransitionAudioId = audioId;

				SlidesManager.Instance.ForceUpdateSlide( _slideData );

				if( Parent == null )
				{
					return;
				}

				Parent.UpdateTransitionsToggle();

				// A row is added only for a real sound that isn't listed yet; its reverse step
				// removes that row again.
				if( AudioDescription == null || Parent.GetAudioById(audioId) != null )
				{
					return;
				}

				Parent.AddSoundToList( AudioDescription );

				CommitedActions.Add( () =>
				{
					var element = Parent.GetAudioById( audioId );
					if( element == null )
					{
						return;
					}

					// The key is removed before Destroy, because Unity destroys the object later
					// in the frame and lookups must not find the row.
					Parent._soundElementsList.Remove( AudioDescription.UniqueIdentifier );

					Destroy( element.gameObject );
				} );
			}
		}

		/// <summary>
		/// Sets one transition sound on every slide in OrderedData, skipping slides that already
		/// have it. Example: slides with A, null and B set to B change the first two and record two
		/// reverse steps.
		/// </summary>
		private class BulkAudioAction : BaseAudioAction
		{
			[CanBeNull]
			protected readonly ISlideCollection Collection;

			public BulkAudioAction( [CanBeNull] SlidesSoundsManager parent, AudioFileDescription audioDescription, ISlideCollection collection )
				: base( parent, audioDescription )
			{
				Collection = collection;
			}

			public override void UpDo()
			{
				base.UpDo();

				if( Collection == null )
				{
					return;
				}

				var audioId = (AudioDescription == null) ? null : AudioDescription.UniqueIdentifier;

				foreach( var data in Collection.OrderedData )
				{
					var oldAudioId = data.TransitionAudioId;

					if( string.Equals( audioId, oldAudioId ) )
					{
						continue;
					}

					// Local copy captured by the reverse-step closure for this slide.
					var slideData = data;

					CommitedActions.Add( () =>
					{
						slideData.TransitionAudioId = oldAudioId;
						SlidesManager.Instance.ForceUpdateSlide( slideData );
					} );

					data.TransitionAudioId = audioId;

					SlidesManager.Instance.ForceUpdateSlide( data );
				}

				// Toggles are rechecked only if at least one slide changed.
				if( Parent != null && CommitedActions.Any() )
				{
					Parent.UpdateTransitionsToggle();
				}
			}
		}

		/// <summary>
		/// Removes a sound everywhere. It clears the sound from every slide that uses it, stops it
		/// if playing and destroys its row; its reverse steps restore the ids and recreate the row
		/// at its old position. It does not call base.UpDo, so the sound is not added to the
		/// presentation's audio manager.
		/// </summary>
		private sealed class RemoveAudioAction : BulkAudioAction
		{
			public RemoveAudioAction( [CanBeNull] SlidesSoundsManager parent,
				[NotNull] AudioFileDescription audioDescription, ISlideCollection collection )
				: base( parent, audioDescription, collection )
			{
			}

			public override void UpDo()
			{
				if( Collection == null || AudioDescription == null )
				{
					return;
				}

				foreach( var data in Collection.OrderedData )
				{
					if( !string.Equals( AudioDescription.UniqueIdentifier, data.TransitionAudioId ) )
					{
						continue;
					}

					var slideData = data;

					CommitedActions.Add( () =>
					{
						slideData.TransitionAudioId = AudioDescription.UniqueIdentifier;
						SlidesManager.Instance.ForceUpdateSlide( slideData );
					} );

					data.TransitionAudioId = null;

					SlidesManager.Instance.ForceUpdateSlide( data );
				}

				if( Parent == null )
				{
					return;
				}

				var element = Parent.GetAudioById( AudioDescription.UniqueIdentifier );

				if( element != null )
				{
					Parent.WillStopPlayback( element );
					// The position is read before the row is destroyed, so undo can restore the
					// row to the same spot.
					var siblingIndex = element.transform.GetSiblingIndex();

					Parent._soundElementsList.Remove( AudioDescription.UniqueIdentifier );

					Destroy( element.gameObject );

					CommitedActions.Add( () =>
					{
						if( Parent == null )
						{
							return;
						}

						var t = Parent.AddSoundToList( AudioDescription );
						t.SetSiblingIndex( siblingIndex );
					} );
					// Lets the list height adapt after the row is gone.
					Parent.EnableAutoLayouts();
				}

				Parent.UpdateTransitionsToggle();
			}
		}
	}
}
