/*
 * Drives snapshot transition animations through a lazily created singleton. A SnapshotView
 * registers itself as the view in its Awake, and the play, seek, stop and visibility calls then
 * act on that view's Animation and images. The list of animation items is loaded from Resources on
 * first access and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FastVSL.Animations
{
	public class SnapshotController
	{

		internal System.Collections.Generic.List<OptionItem> AnimationSettingsList
		{
			get
			{
				if (_animationSettings == null)
				{
					// The asset is kept in the field, so later reads reuse it without loading
					// again.
					_animationSettings = Resources.Load("AssetFiles/AnimationSettings", typeof(AnimationSettings)) as AnimationSettings;
				}

				return _animationSettings.animationItems ?? new System.Collections.Generic.List<OptionItem>();
			}
		}

		private static SnapshotController _instance;
		private AnimationSettings _animationSettings = null;

		public static SnapshotController Instance
		{
			get { return _instance ?? (_instance = new SnapshotController()); }
		}

		private SnapshotView _view;

		internal SnapshotView View
		{
			set { _view = value; }
		}

		internal bool IsVisible { get; private set; }

		public void PlayAnimation(AnimationClip clip, Texture forwardTexture, Texture backTexture)
		{
			_view.SetAnimationClip(clip);
			_view.SetForegroundSnapshot(forwardTexture);
			_view.SetBackgroundSnapshot(backTexture);
			_view.SnapshotAnimation.Play();
		}


		public void GoToTime(float time, bool isRequireStop)
		{
			// A time within the clip's length is applied, then the clip is played and sampled so
			// the pose shows at once. For example, a length of 2 with a time of 2.5 hides the view
			// instead. That branch calls the view directly, so IsVisible keeps its old value.
			AnimationState state = _view.SnapshotAnimation[_view.SnapshotAnimation.clip.name];

			if (state.length >= time)
			{
				_view.SnapshotAnimation[_view.SnapshotAnimation.clip.name].time = time;
				_view.SnapshotAnimation.Play();
				_view.SnapshotAnimation.Sample();

				if (isRequireStop)
				{
					StopAnimation();
				}
			}
			else
			{
				_view.SetVisible(false);
			}
		}

		public void StopAnimation()
		{
			_view.SnapshotAnimation.Stop();
		}

		public void SetVisible(bool isVisible)
		{
			IsVisible = isVisible;
			_view.SetVisible(isVisible);
		}

	}
}
