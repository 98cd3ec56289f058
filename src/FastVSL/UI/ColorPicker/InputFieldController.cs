/*
 * Holds a caret pivot, centered by default, for other code to read; Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.ColorPicker
{
	public class InputFieldController : MonoBehaviour
	{
		#region Fields
		public Vector2 CaretPivot = new Vector2(0.5f, 0.5f);
		#endregion

		#region Unity Methods
		private void Update()
		{
		}
		#endregion
	}
}
