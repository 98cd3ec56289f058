/*
 * While _pickingColor is true, each frame pushes the color from PickColor, which always returns
 * white, into the controller; a left mouse press ends picking.
 */
using UnityEngine;

namespace FastVSL.UI.ColorPicker
{
	public class ColorPickerPipetka : MonoBehaviour
	{
		#region Fields

		private bool _pickingColor;
		public ColorPickerController CPC;

		#endregion

		#region Private Methods

		private void DeactivateColorPicking()
		{
			_pickingColor = false;
		}

		private static Color PickColor()
		{
			return Color.white;
		}
	    
		#endregion
        
		#region Mono Methods

		private void Update()
		{
			if (!_pickingColor)
				return;

			// The color is applied before the click check, so it is also applied on the frame of
			// the click.
			CPC.SetColor(PickColor());

			if (!Input.GetMouseButtonDown(0))
				return;

			// use this to cancel a pick on any mouse click:
			Debug.Log("Pressed left click. Deactivating color picking.");
			DeactivateColorPicking();
		}
        #endregion

	}
}
