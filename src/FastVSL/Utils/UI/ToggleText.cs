/*
 * Sets a Text's color from a boolean toggle value, using toggleOnColor for true and toggleOffColor
 * for false.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Utils.UI
{
	public class ToggleText : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Text text;

		[SerializeField]
		private Color toggleOffColor = Color.white;

		[SerializeField]
		private Color toggleOnColor = Color.white;

		[UsedImplicitly]
		public void OnValueChange(bool toggleValue)
		{
			text.color = !toggleValue ? toggleOffColor : toggleOnColor;
		}
	}
}
