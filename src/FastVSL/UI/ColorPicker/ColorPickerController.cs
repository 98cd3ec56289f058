/*
 * Drives a uCPf.ColorPicker window: shows its color as hex text, sets the color from typed hex,
 * lets the window be dragged, and manages its change and close listeners. After a reset,
 * onCloseClick holds CloseColorPicker. Adding an exit listener clears _onExitExec, and while it is
 * false RemoveAllListeners reactivates the parent object. Closing clears the change listeners,
 * resets the close listeners, restores the flag and hides this object.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.UI.ColorPicker
{
	public class ColorPickerController : MonoBehaviour, IDragHandler
	{
		#region Fields
		[SerializeField]
		private uCPf.ColorPicker _colorPicker;

		public InputField HEXText;

		#endregion

		#region Private Fields

		/// <summary>
		/// Close listeners; after ResetExitButtonListeners the only entry is CloseColorPicker.
		/// </summary>
		private readonly UnityEvent onCloseClick = new UnityEvent();

		/// <summary>
		/// False once an exit listener has been added; RemoveAllListeners then reactivates the
		/// parent.
		/// </summary>
		private bool _onExitExec = true;
		#endregion

		#region Event Handlers

		/// <summary>
		/// Moves the window by the pointer's frame delta: the current screen point plus the delta
		/// is converted back to a world point on this rect.
		/// </summary>
		public void OnDrag(PointerEventData eventData)
		{
			var startPoint = RectTransformUtility.WorldToScreenPoint(null, transform.position);
			Vector3 curPos;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(
				GetComponent<RectTransform>(), startPoint + eventData.delta, null, out curPos
			);
			transform.position = curPos;
		}
		#endregion

		#region Mono Methods
		private void Awake()
		{
			// The grandparent is moved last among its siblings so the picker draws above them.
			transform.parent.parent.SetAsLastSibling();
			ResetExitButtonListeners();
		}
		#endregion

		#region Public Methods
		public void RemoveAllListeners()
		{
			if(!_onExitExec)
			{
				transform.parent.gameObject.SetActive(true);
			}
			_colorPicker.OnChange.RemoveAllListeners();
		}

		/// <summary>
		/// Each call also attaches SetHEXText so the hex field follows color changes; any exception
		/// from that second add is swallowed.
		/// </summary>
		public void AddListener(UnityAction<Color> listener)
		{
			_colorPicker.OnChange.AddListener(listener);
			try
			{
				_colorPicker.OnChange.AddListener(SetHEXText);
			}
			catch
			{
			}
		}

		public void AddListenerOnExit(UnityAction listener)
		{
			onCloseClick.AddListener(listener);
			_onExitExec = false;
		}

		private void ResetExitButtonListeners()
		{
			onCloseClick.RemoveAllListeners();
			onCloseClick.AddListener(CloseColorPicker);
		}

		public void CloseColorPicker()
		{
			// RemoveAllListeners runs while _onExitExec may still be false, so the parent can be
			// reactivated before the flag is restored and this object hidden.
			RemoveAllListeners();
			ResetExitButtonListeners();
			_onExitExec = true;
			transform.gameObject.SetActive(false);
		}

		[UsedImplicitlyAttribute]
		public void OnCloseClick()
		{
			// The invoked listeners include CloseColorPicker after a reset, and CloseColorPicker
			// is then called again directly.
			onCloseClick.Invoke();
			CloseColorPicker();
		}

		[UsedImplicitlyAttribute]
		public void SetHEX(string HEX)
		{
			SetColor(HexConverter.HexToColor(HEX));
		}

		public void SetHEXText(Color color)
		{
			HEXText.text = HexConverter.ColorToHex(color);
		}

		public void SetColor(Color color)
		{
			// StartCoroutine needs this object to be active, which is why ColorPickerHandler.Show
			// activates it before calling SetColor.
			_colorPicker.hsv = color;
			HEXText.text = HexConverter.ColorToHex(color);
			// Color picker collision bug fix
			StartCoroutine(UpdateColorPickerAfterDelay(0.01f));
		}

		private IEnumerator UpdateColorPickerAfterDelay(float delay)
		{
			yield return new WaitForSeconds(delay);
			_colorPicker.UpdateUI();
		}

		#endregion
	}
}
