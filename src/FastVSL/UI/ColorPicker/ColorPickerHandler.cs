/*
 * Keeps one scene-wide handler that opens the color picker controller with a modal mask, sets its
 * starting color and attaches the callers' change and exit callbacks. Hide turns both the
 * controller and the mask off.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace FastVSL.UI.ColorPicker
{
	public class ColorPickerHandler : MonoBehaviour
	{
		#region Static
		public static ColorPickerHandler Instance { get; private set; }
		#endregion

		#region Fields
		[SerializeField]
		private ColorPickerController _controller;

		[SerializeField]
		private GameObject _modalWindowMask;

		#endregion

		#region Mono Methods

		private void Awake()
		{
			_controller.gameObject.SetActive(false);
			_modalWindowMask.gameObject.SetActive (false);
			// The controller and mask are hidden before this check; a second handler then destroys
			// its own object.
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				Destroy(gameObject);
			}
		}

		#endregion

		#region Public Methods
		public void Show(Color32 color, UnityAction<Color> callback = null, UnityAction onExitCallback = null)
		{
			_controller.gameObject.SetActive(true);
			_modalWindowMask.gameObject.SetActive (true);
			// The controller is activated first because SetColor starts a coroutine.
			_controller.SetColor(color);

			if (callback != null)
			{
				_controller.AddListener(callback);
			}
			if (onExitCallback != null)
			{
				_controller.AddListenerOnExit(onExitCallback);
			}
			// Hide is registered on every Show, so closing through OnCloseClick also removes the
			// mask.
			_controller.AddListenerOnExit(Hide);
		}

		[UsedImplicitly]
		public void Hide()
		{
			_controller.gameObject.SetActive(false);
			_modalWindowMask.gameObject.SetActive (false);
		}
		#endregion
	}
}
