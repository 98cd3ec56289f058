/*
 * Controls a snapshot transition animation through one shared instance and an assigned
 * SnapshotView. Set View first, since every playback and visibility method uses it. Animation
 * options come from an AnimationSettings asset that is loaded from Resources on first read and
 * then cached.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace FastVSL.Animations {
	public class SnapshotControler  {
        //This class is singleton

		private static SnapshotControler _instance; 
        private AnimationSettings _animationSettings; //read animation from setting file
        private SnapshotView _view;
        
		public SnapshotControler(){
		}

        public static SnapshotControler Instance
        {
            get
            {
                // Created on first access, then reused.
                return _instance ?? (_instance = new SnapshotControler());
            }
        }

        #region Properties 
        internal List<OptionItem> AnimationSettingsList {
            get {
                if (_animationSettings == null) {
                    _animationSettings = Resources.Load ("AssetFiles/AnimationSettings", typeof(AnimationSettings)) as AnimationSettings;
                }

                // A null item list yields a new empty list on each read.
                return _animationSettings.animationItems ?? new List<OptionItem>();
            }
        }

        internal SnapshotView View {
            set { 
                _view = value;
            }
        }

        internal bool IsVisible {
            get; private set;
        }
        #endregion

        public void PlayAnimation(AnimationClip clip, Texture forwardTexture, Texture backTexture) {

			_view.SetAnimationClip (clip);
			_view.SetForegroundSnapshot (forwardTexture);
			_view.SetBackgroundSnapshot (backTexture);
			_view.SnapshotAnimation.Play ();
        }

		public void GoToTime(float time, bool isRequireStop) {
            
			// The clip set by PlayAnimation decides the length checked below.
			var animState = _view.SnapshotAnimation [_view.SnapshotAnimation.clip.name];

            if (animState.length >= time) {
                _view.SnapshotAnimation [_view.SnapshotAnimation.clip.name].time = time;
                _view.SnapshotAnimation.Play ();
                // Applies the pose at the new time at once.
                _view.SnapshotAnimation.Sample ();

                if (isRequireStop) {
                    StopAnimation ();
                }

            } else {
                // A time past the clip end, such as 2.5 on a 2 second clip, hides the view without
                // changing IsVisible.
                _view.SetVisible (false);
            }
		}

		public void StopAnimation() {

			_view.SnapshotAnimation.Stop ();
		}
			
		public void SetVisible(bool isVisible) {
            IsVisible = isVisible;
            // Keeps IsVisible in step with the view.
            _view.SetVisible (isVisible);
		}
	}
}
