/*
 * Panel where the user edits presentation text and marks the points where it splits into slides
 * with the ¶ mark. In auto mode the text splits at every line break, and the marks are rebuilt
 * after each edit; in manual mode only typed marks split it. Each split is written to the
 * presentation container as TextToSplittingData. Next converts that into SplittedTextData and
 * hands over to the split editor. If SplittedTextData already exists on Initialize, the panel
 * hides and goes straight to the editor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using static FastVSL.SceneController;

namespace FastVSL
{
	public class StaticSplitTextPanel : BaseSplitTextPanel
	{
		[SerializeField] private SplittedTextEditor _splitEditor;
		[SerializeField] private Button _addSplitMarkButton;
		[SerializeField] private Toggle _autoSplitToggle;
		[SerializeField] private Button _nextButton;
		[SerializeField] private Text _hintLabel;

		private Event _event;
		/// <summary>
		/// True while the panel sets the field text itself or a deferred split is pending;
		/// OnTextEdit ignores changes during that time.
		/// </summary>
		private bool _editStart;

		public void Start()
		{
			InputFieldComponent.InputField.Select();
			InputFieldComponent.InputField.ActivateInputField();
			OnAutoSplitHandler(_autoSplitToggle.isOn);
		}

		public override void ShowPanel()
		{
			base.ShowPanel();
			// Next is enabled only when the text has non-whitespace characters.
			_nextButton.interactable = InputFieldComponent.InputField.text.Trim().Length != 0;
			_hintLabel.text = "Use Ctrl+Enter or the button at the bottom to add slide marks to the text. Text will be \n"
			                  + "automatically split into a new slide  at such mark.";
		}


		public override void Initialize()
		{
			var container = Presentation.Current.Container;

			// Existing split data means splitting is done, so the editor opens directly.
			if (container.Contains<SplittedTextData>())
			{
				HidePanel();
				_splitEditor.Initialize();
				return;
			}

			var data = container.Get<TextToSplittingData>();
			var listOfPhrases = data.ListOfPhrases;

			_autoSplitToggle.gameObject.SetActive(true);
			_addSplitMarkButton.gameObject.SetActive(true);

			DisplaySplittedText(listOfPhrases);
			_autoSplitToggle.isOn = true;

			_nextButton.interactable = InputFieldComponent.InputField.text.Trim().Length != 0;
		}

		[UsedImplicitly]
		public void OnTextEdit(string text)
		{
			// Ignores edits made by the panel itself or made while a deferred split is pending.
			if (_editStart)
			{
				return;
			}

			_nextButton.interactable = InputFieldComponent.InputField.text.Trim().Length != 0;

			if (_autoSplitToggle.isOn)
			{
				StartCoroutine(WaitAndSplit());
			}
		}

		private IEnumerator WaitAndSplit()
		{
			// Splitting runs at the end of the frame, not inside the change event. The flag stays
			// set through the following frame, so changes raised then are ignored.
			_editStart = true;
			yield return new WaitForEndOfFrame();
			DisplaySplittedText(FinalSplit());
			yield return new WaitForEndOfFrame();
			_editStart = false;
		}

		[UsedImplicitly]
		public void OnCancelHandler()
		{
			InputFieldComponent.InputField.text = string.Empty;
			// Deletes the whole current presentation, then loads the dashboard as the completion
			// callback.
			PresentationManager.DeletePresentation(Presentation.Current.Id, LoadDashboard);
		}

		[UsedImplicitly]
		public void OnNextHandler()
		{
			HidePanel();
			// FinalSplit also stores TextToSplittingData, which is removed right after
			// SplittedTextData is put, leaving only the split result.
			var listOfPhrases = FinalSplit().ToList();

			var splittedTextData = new SplittedTextData {ListOfPhrases = listOfPhrases};

			var container = Presentation.Current.Container;

			container.Put(splittedTextData);

			container.Remove<TextToSplittingData>();

			_splitEditor.Initialize();
		}

		[UsedImplicitly]
		public void OnAddSplitSymbolHandler()
		{
			// Reads the caret kept by InputFieldFix, so the field must be that type or the cast
			// throws.
			var fixedPos = ((InputFieldFix) InputFieldComponent.InputField).FixedCaretPosition;

			InputFieldComponent.InputField.text = InputFieldComponent.InputField.text.Insert(fixedPos, '¶'.ToString());

			InputFieldComponent.InputField.ActivateInputField();

			StartCoroutine(ActivateInput());
		}

		private IEnumerator ActivateInput()
		{
			// After a short delay, the caret and selection are set back to the stored position.
			yield return new WaitForSeconds(0.05f);

			var fixedPos = ((InputFieldFix) InputFieldComponent.InputField).FixedCaretPosition;

			InputFieldComponent.InputField.caretPosition = fixedPos;
			InputFieldComponent.InputField.selectionFocusPosition = InputFieldComponent.InputField.selectionAnchorPosition = fixedPos;
		}

		/// <summary>
		/// Switches auto marking on the field, which must be a SplitTextInputFieldMod.
		/// </summary>
		[UsedImplicitly]
		public void OnAutoSplitHandler(bool value)
		{
			((SplitTextInputFieldMod) InputFieldComponent.InputField).IsAutoMark = value;
			// The mark button works only in manual mode, because auto mode rebuilds marks from
			// line breaks.
			_addSplitMarkButton.interactable = !value;
		}

		[UsedImplicitly]
		public void UpdateSplittedText()
		{
			DisplaySplittedText(FinalSplit());
			StartCoroutine(ActivateInput());
		}

		private IEnumerable<string> FinalSplit()
		{
			// Each call stores the current split in the container as TextToSplittingData.
			var splittedText = _autoSplitToggle.isOn
				? SplitStaticAuto(InputFieldComponent.InputField.text)
				: SplitStaticNonauto(InputFieldComponent.InputField.text);

			var container = Presentation.Current.Container;

			var result = splittedText.ToList();
			container.Put(new TextToSplittingData {ListOfPhrases = result});

			return result;
		}

		private static IEnumerable<string> SplitStaticAuto(string textToSplit)
		{
			// Auto mode drops every mark and splits at each line break: "a¶\nb\n c" gives "a",
			// "b", "c". Blank lines stay as empty phrases.
			var splittedText = textToSplit.Replace('¶'.ToString(), string.Empty);

			var splitResult = splittedText.Split('\n');

			return splitResult.Select(str => str.Trim().Replace('\n'.ToString(), string.Empty));
		}

		/// <summary>
		/// Manual mode splits only at marks, trims each piece (so the newline after a mark goes and
		/// typed line breaks stay), and drops blank pieces. Example: "a¶\nb\nc" gives "a" and "b\nc".
		/// </summary>
		private static IEnumerable<string> SplitStaticNonauto(string textToSplit)
		{
			var splittedText = textToSplit.Split('¶');

			return splittedText.Where(str => str.Trim().Length > 0)
				.Select(str => str.Trim());
		}

		private void DisplaySplittedText(IEnumerable<string> splittedText)
		{
			// Phrases are joined by a mark and a line break: "a","b" becomes "a¶\nb", which both
			// split modes turn back into "a","b".
			var separator = $"{'¶'}\n";

			var text = string.Join(separator, splittedText.ToArray());

			// Only listeners added from code are removed; OnTextEdit is added back after the text
			// is set.
			InputFieldComponent.InputField.onValueChanged.RemoveAllListeners();

			// Listeners set in the editor still fire during this assignment, so the flag makes
			// OnTextEdit ignore them.
			_editStart = true;
			InputFieldComponent.InputField.text = text;
			_editStart = false;

			InputFieldComponent.InputField.onValueChanged.AddListener(OnTextEdit);
		}
	}
}
