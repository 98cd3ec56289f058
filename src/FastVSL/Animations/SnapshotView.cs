/*
 * Unity component that holds the background and foreground RawImage layers and the Animation that
 * SnapshotController drives. In Awake it registers itself as the controller's view, so controller
 * calls only work after this component has woken.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace FastVSL.Animations
{
	public class SnapshotView : MonoBehaviour
	{

		[SerializeField]
		[FormerlySerializedAs("backgrounSnapshot")]
		private RawImage _backgrounSnapshot;

		[SerializeField]
		[FormerlySerializedAs("snapshotImage")]
		private RawImage _foregrounSnapshot;

		[SerializeField]
		[FormerlySerializedAs("snapshotAnimation")]
		private Animation _snapshotAnimation;

		internal Animation SnapshotAnimation
		{
			get { return _snapshotAnimation; }
		}

		private void Awake()
		{
			SnapshotController.Instance.View = this;
		}

		internal void SetBackgroundSnapshot(Texture snapshot)
		{
			_backgrounSnapshot.texture = snapshot;
		}

		internal void SetForegroundSnapshot(Texture snapshot)
		{
			_foregrounSnapshot.texture = snapshot;
		}

		internal void SetAnimationClip(AnimationClip clip)
		{
			_snapshotAnimation.clip = clip;
		}

		/// <summary>
		/// Both image layers are switched together, and the Animation's object is left as it is.
		/// </summary>
		internal void SetVisible(bool isVisible)
		{
			_foregrounSnapshot.gameObject.SetActive(isVisible);
			_backgrounSnapshot.gameObject.SetActive(isVisible);
		}

	}
}
