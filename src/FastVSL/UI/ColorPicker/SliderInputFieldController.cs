/*
 * Keeps a Slider and the InputField on this object in sync both ways. Typed text moves the slider
 * when it parses and is in range. Slider moves rewrite the text unless the field has focus. Ending
 * an edit reformats the text from the slider. Start needs an InputField on the same GameObject.
 */
using System;
using System.Globalization;
using FastVSL.UI.Alerts;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.ColorPicker
{
	public class SliderInputFieldController : MonoBehaviour
	{
		#region Fields
		private InputField _input;
		public Slider Slider;

		#endregion

		#region Mono Methods
		private void Start()
		{
			_input = GetComponent<InputField>();

			SliderValueChange();
			Slider.onValueChanged.AddListener(a =>
			{
				// While the user types, the field keeps the typed text; it is formatted at end of edit.
				if (!_input.isFocused)
					SliderValueChange();
			});
			_input.onValueChanged.AddListener(a =>
			{
				InputFieldChange();
			});
			_input.onEndEdit.AddListener(a =>
			{
				SliderValueChange();
			});
		}
        #endregion
        
		#region Public Methods

		public void InputFieldChange()
		{
			try
			{
				// Invariant culture makes "0.5" parse in any locale. Out-of-range or unparsable
				// text leaves the slider unchanged, and the end-edit handler later replaces it
				// with the slider's value.
				if (float.Parse(_input.text, CultureInfo.InvariantCulture) >= Slider.minValue && float.Parse(_input.text, CultureInfo.InvariantCulture) <= Slider.maxValue)
				{
					Slider.value = float.Parse(_input.text, CultureInfo.InvariantCulture);
				}
			}
			catch (FormatException e)
			{
				Debug.Log("ERROR!!! " + e.Message);
			}
		}

		public void SliderValueChange()
		{
			// The "N" format gives two decimals, so 0.456 shows as "0.46"; setting the text raises
			// the field's onValueChanged, which writes that rounded value back to the slider.
			_input.text = Slider.value.ToString("N", CultureInfo.InvariantCulture);
		}
        #endregion
	}
}
