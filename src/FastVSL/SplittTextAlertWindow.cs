/*
 * Alert that lists phrases and offers two buttons, configured through chained setters before Show.
 * The setters store values in a data object. Show activates the window and builds the text and
 * buttons from that data, localizing default labels when none were set. Either button hides the
 * window, which also discards the data, so each showing needs its setters called again.
 */
using System.Collections.Generic;
using System.Linq;
using FastVSL.Internationalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL
{
	public class SplittTextAlertWindow : MonoBehaviour
	{
		[SerializeField] private Text _messageField;
		[SerializeField] private InputField _phrasesField;
		[SerializeField] private Text _firstButtonLabel;
		[SerializeField] private Button _firstButton;
		[SerializeField] private Text _secondButtonLabel;
		[SerializeField] private Button _secondButton;

		private SplittTextAlertWindowData _data = new SplittTextAlertWindowData();

		private void OnValidate()
		{
		}

		public SplittTextAlertWindow SetPhrases(IEnumerable<string> resultOfChecking)
		{
			// Phrases are joined one per line; for example, ["a","b"] becomes "a\nb".
			_data.TextWithPrases = string.Join("\n", resultOfChecking.ToArray());

			return this;
		}

		public SplittTextAlertWindow SetFirstButtonText(string buttonName)
		{
			// Labels are localized when set, so pass untranslated text.
			_data.FirstButtonName = Localization.Localize(buttonName);

			return this;
		}

		public SplittTextAlertWindow SetSecondButtonText(string buttonName)
		{
			_data.SecondButtonName = Localization.Localize(buttonName);

			return this;
		}

		public SplittTextAlertWindow SetSecondButtonCallback(UnityAction callback)
		{
			_data.SecondButtonCallback = callback;

			return this;
		}

		public void Show()
		{
			gameObject.SetActive(true);
			BuildWindow();
		}

		private void BuildWindow()
		{
			_messageField.text =
				Localization.Localize("Some sentences are too long to put on an individual phrases.\nIf you proceed, we will automatically break them up.");

			_phrasesField.text = _data.TextWithPrases ?? string.Empty;

			_firstButtonLabel.text = _data.FirstButtonName ?? Localization.Localize("Cancel");
			_secondButtonLabel.text = _data.SecondButtonName ?? Localization.Localize("OK");

			// Removing listeners first keeps repeated Show calls from stacking handlers.
			_firstButton.onClick.RemoveAllListeners();
			_firstButton.onClick.AddListener(Hide);

			_secondButton.onClick.RemoveAllListeners();
			if (_data.SecondButtonCallback != null)
			{
				// The callback is added before Hide, so it runs before the data is reset.
				_secondButton.onClick.AddListener(_data.SecondButtonCallback);
			}

			_secondButton.onClick.AddListener(Hide);
		}

		private void Hide()
		{
			gameObject.SetActive(false);
			_data = new SplittTextAlertWindowData();
		}

		/// <summary>
		/// Holds the pending settings; null fields fall back to the defaults in BuildWindow.
		/// </summary>
		private class SplittTextAlertWindowData
		{
			public string TextWithPrases;
			public string FirstButtonName;
			public string SecondButtonName;
			public UnityAction SecondButtonCallback;
		}
	}
}
