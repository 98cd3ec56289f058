using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.UI.StageBar
{
	/// <summary>
	/// The bar of steps over the working region (design, script, slides); a finished step moves it
	/// on to slide editing.
	/// </summary>
	public class StagebarController : MonoBehaviour
	{
		[SerializeField]
		private Toggle _editSlideStage;

		public void DidClickEditSlide()
		{
			_editSlideStage.isOn = true;
		}
	}
}
