/*
 * Focuses its InputField when the object is enabled and removes characters that are not allowed in
 * file names from the field's text on each change.
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Utils.Text
{
	public class CustomInputField : MonoBehaviour
	{
		[SerializeField, Header("Input Field")]
		private InputField inputField;

		public void OnEnable()
		{
			inputField.Select();
		}

		[UsedImplicitly]
		public void OnValueChange(string text)
		{
			// Reads the field's current text, not the parameter, and removes any run of * : ? < >
			// | " \ or /.
			inputField.text = Regex.Replace(inputField.text, @"[*:?<>|""\\/]+", string.Empty);
		}
	}
}
