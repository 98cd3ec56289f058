using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FastVSL.Utils.UI
{
	/// <summary>
	/// Sits on the root canvas: its rect follows the window, so a change of its dimensions is a
	/// change of the window size.
	/// </summary>
	public class WindowSize : UIBehaviour
	{
		public static WindowSize Instance { get; private set; }

		public UnityEvent OnScreenResolutionChanged = new UnityEvent();

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		protected override void OnRectTransformDimensionsChange()
		{
			OnScreenResolutionChanged.Invoke();
		}
	}
}
