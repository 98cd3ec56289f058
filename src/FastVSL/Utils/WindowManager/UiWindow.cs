/*
 * Base class for windows that push themselves onto the WindowManager stack when shown and remove
 * themselves when hidden. Escape hides the window by default; Return and Space do nothing.
 */
using UnityEngine;

namespace FastVSL.Utils.WindowManager
{
	public abstract class UiWindow : MonoBehaviour
	{
		public virtual void ShowWindow()
		{
			WindowManager.Singleton.RegisterWindow(this);
		}

		public virtual void HideWindow()
		{
			WindowManager.Singleton.UnRegisterWindow(this);
		}

		public virtual void OnEscKeyCode()
		{
			HideWindow();
		}

		public virtual void OnReturnKeyCode()
		{
		}

		public virtual void OnSpaceKeyCode()
		{
		}
	}
}
