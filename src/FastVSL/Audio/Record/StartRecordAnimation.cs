using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL.Audio.Record
{
	/// <summary>
	/// The countdown shown before recording: one number a second on the label, then the label hides.
	/// </summary>
	public class StartRecordAnimation : MonoBehaviour
	{
		public static StartRecordAnimation Instance { get; private set; }

		[SerializeField] private Text _text;
		[SerializeField] private int _countdown = 3;

		private void Awake()
		{
			Instance = this;
		}

		public IEnumerator AnimateText()
		{
			_text.gameObject.SetActive(true);
			for (var i = _countdown; i > 0; i--)
			{
				_text.text = i.ToString();
				yield return new WaitForSeconds(1f);
			}
			_text.gameObject.SetActive(false);
		}
	}
}
