/*
 * Shows one slide's thumbnail in a scroll-list cell. Setting Content stops the cell's coroutines
 * and looks in SlidesManager's collection for a controller that already has a thumbnail. If there
 * is none, the cell shows a shared default texture chosen by slide order and starts a coroutine
 * that fetches the controller, refreshes its thumbnail and stores it in an empty default slot.
 * While a controller is cached, LateUpdate asks it to refresh its thumbnail at most once per
 * second of real time. Init must supply the shared defaults before Content is set, or no defaults
 * are used.
 */
using System;
using System.Collections;

using JetBrains.Annotations;

using UnityEngine;

namespace FastVSL.UI.Slides {
	public abstract class SlideDataListViewCell : MonoBehaviour, Common.LoopScrollView.ILoopScrollViewCell {
		/// <summary>
		/// Base wait before fetching the controller; UpdateThumbnail multiplies it by a frame-time
		/// coefficient.
		/// </summary>
		private const float _DELAY_BEFORE_UPDATE_CONTROLLER = 0.1f;
		/// <summary>
		/// Cap on that coefficient, so the wait never exceeds 0.1 × 20 = 2 seconds.
		/// </summary>
		private const float _LIMIT_UPDATE_CONTROLLER_COEF = 20f;
		private const float _DELAY_BEFORE_UPDATE_THUMBNAIL = 1f;
		/// <summary>
		/// Frame time at 30 fps; any slower frame raises the coefficient above 1.
		/// </summary>
		private const float _DELTA_TIME_THRESHOLD = 1f / 30f;

		[CanBeNull] private SlideController _cachedController;
		[CanBeNull] private SlideData _content;
		[CanBeNull] private Texture[] _defaultThumbnails;
		private float _lastUpdateTime;

		[CanBeNull]
		public SlideData Content {
			get { return _content; }
			set {
				// Assigning the same object again does nothing, so the thumbnail is not reloaded.
				if (_content == value) {
					return;
				}

				// Dropped so that LateUpdate stops refreshing the previous slide's controller.
				_cachedController = null;
				_content = value;
				SetupContent();
			}
		}

		public void Init([CanBeNull] Texture[] thumbnails) {
			_defaultThumbnails = thumbnails;
		}

		protected virtual void SetupContent() {
			// Cancels a pending fetch for the slide shown before.
			StopAllCoroutines();
			if (Content == null) {
				return;
			}

			var id = Content.Id;
			bool thumbnailConfigured = false;

			SlidesManager.Instance.Collection.Perform(delegate (SlideController view) {
					if (view.Thumbnail == null) {
						return;
					}

					SetThumbnail(view.Thumbnail);
					thumbnailConfigured = true;
					_cachedController = view;
				}, id
			);

			if (thumbnailConfigured) {
				return;
			}

			// With no default texture to show, the fetch runs at once instead of after a delay.
			var rush = true;
			if (_defaultThumbnails != null) {
				// Slides share the defaults cyclically: with 6 slots, order 8 uses slot 2.
				var index = Content.Order % _defaultThumbnails.Length;
				var defaultThumbnail = _defaultThumbnails[index];
				if (defaultThumbnail != null) {
					SetThumbnail(defaultThumbnail);
					rush = false;
				}
			}

			var data = Content;
			StartCoroutine(UpdateThumbnail(data, rush));
		}

		protected abstract void SetThumbnail(Texture texture);

		private void LateUpdate() {
			if (_cachedController == null) {
				return;
			}

			var time = Time.realtimeSinceStartup;
			// Throttles refreshes to one per second of real time.
			if ((time - _DELAY_BEFORE_UPDATE_THUMBNAIL) < _lastUpdateTime) {
				return;
			}

			_lastUpdateTime = time;
			_cachedController.UpdateThumbnail();
		}

		private IEnumerator UpdateThumbnail([NotNull] SlideData data, bool rush) {
			if (!rush) {
				// Example: deltaTime 0.1 gives 0.1 / 0.0333 = 3, so the wait is 0.3 s; a fast
				// frame clamps the coefficient to 1 and the wait to 0.1 s.
				var coef = Math.Min(Math.Max(Time.deltaTime / _DELTA_TIME_THRESHOLD, 1f), _LIMIT_UPDATE_CONTROLLER_COEF);
				yield return new WaitForSecondsRealtime(_DELAY_BEFORE_UPDATE_CONTROLLER * coef);
			}

			var collection = SlidesManager.Instance.Collection;
			// Ends when the cell shows other content and has no cached controller, or when the
			// collection no longer holds this slide's id.
			if ((_cachedController == null) && (Content != data) || !collection.Contains(data.Id)) {
				yield break;
			}

			var controller = collection.GetSlideController(data.Id);
			_cachedController = controller;

			controller.UpdateThumbnail();
			var texture = controller.Thumbnail;
			SetThumbnail(texture);

			if (_defaultThumbnails == null) {
				yield break;
			}

			var index = data.Order % _defaultThumbnails.Length;
			// The first loaded texture fills an empty slot, so later slides mapped to that slot
			// show it and skip the rushed fetch.
			if (_defaultThumbnails[index] == null) {
				_defaultThumbnails[index] = texture;
			}
		}

		#region ILoopScrollViewCell Implementation

		public Transform View {
			get { return transform; }
		}

		public string ReuseIdentifier {
			get { return null; }
		}

		public Common.LoopScrollView.LoopScrollViewController Controller { get; set; }

		#endregion
	}
}
