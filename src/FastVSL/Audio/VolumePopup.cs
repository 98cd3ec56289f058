using FastVSL.UI.FullScreenProgressbar;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Audio
{
	/// <summary>
	/// A small popup over a volume slider that shows the volume as "NN%" while the slider is held.
	/// </summary>
	public class VolumePopup : MonoBehaviour
	{
		[SerializeField] private Text _valueText;

		public void SetVolume(IProgressValueModel value)
		{
			_valueText.text = value.StringValue;
		}
	}
}
