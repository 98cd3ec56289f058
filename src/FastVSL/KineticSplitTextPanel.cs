/*
 * Lets the user edit free text, one phrase per line, for a kinetic presentation, and checks each
 * line against the character capacity of the template's text elements before passing it to the
 * split editor. While editing, the text is kept in the presentation container as
 * TextToSplittingData. On Next, if every line fits, the lines are stored as SplittedTextData, the
 * draft is removed and the editor is initialized. If a line does not fit, an alert offers to split
 * the text automatically at word boundaries and reload it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace FastVSL
{
	public class KineticSplitTextPanel : BaseSplitTextPanel
	{
		#region Unity members

		[SerializeField] private Button             _nextButton;
		[SerializeField] private SplittedTextEditor _splitEditor;
		[SerializeField] private Text               _hintLabel;
		[SerializeField] private SplittTextAlertWindow _alertWindow;

		#endregion

		private Event _event;

		#region BaseSplitTextPanel

		public override void ShowPanel()
		{
			base.ShowPanel();

			// Next is enabled only when the field holds something other than whitespace;
			// Initialize and OnTextEdit repeat the same check.
			_nextButton.interactable = (InputFieldComponent.InputField.text.Trim().Length != 0);

			_hintLabel.text = "Divide the text so that each line of text is placed in a row on the slide.";
		}

		public override void Initialize()
		{
			var container = Presentation.Current.Container;

			// Once a split result is stored, this panel is skipped and the editor is rebuilt from
			// that data.
			if (container.Contains<SplittedTextData>())
			{
				HidePanel();
				_splitEditor.Initialize();
				return;
			}

			var initData = container.Get<TextToSplittingData>();
			var textList = initData.ListOfPhrases;
			// Phrases are joined with newlines so each one sits on its own line; OnTextEdit and
			// OnNextHandler split on '\n' to get them back.
			InputFieldComponent.InputField.text = String.Join("\n", textList.ToArray());

			_nextButton.interactable = (InputFieldComponent.InputField.text.Trim().Length != 0);
		}

		#endregion

		#region Panel events

		[UsedImplicitly]
		public void OnTextEdit(string text)
		{
			var container = Presentation.Current.Container;
			// Every edit overwrites the draft in the container, so a later Initialize restores the
			// latest text; lines are not trimmed here.
			var splitTextData = new TextToSplittingData {
				ListOfPhrases = new List<string>(InputFieldComponent.InputField.text.Split('\n')),
			};

			container.Put(splitTextData);

			_nextButton.interactable = (InputFieldComponent.InputField.text.Trim().Length != 0);
		}

		[UsedImplicitly]
		public void OnCancelHandler()
		{
			InputFieldComponent.InputField.text = String.Empty;

			PresentationManager.DeletePresentation(Presentation.Current.Id, SceneController.LoadDashboard);
		}

		[UsedImplicitly]
		public void OnNextHandler()
		{
			// Lines are trimmed before the length check and before storage, so surrounding spaces
			// do not count toward an element's capacity.
			var splittedTextArray = InputFieldComponent.InputField.text.Split('\n').Select(item => item.Trim());
			var splittedTextList = splittedTextArray.ToList();

			var uncontainedPhrases = CheckTextSplitting(splittedTextList).ToList();
			var existUncontainedPhrase = uncontainedPhrases.Any();
			if (existUncontainedPhrase)
			{
				_alertWindow
					.SetPhrases(uncontainedPhrases)
					.SetFirstButtonText("Cancel")
					.SetSecondButtonText("Split")
					.SetSecondButtonCallback(SplitTextAutomatically)
					.Show();
				return;
			}

			HidePanel();

			var container = Presentation.Current.Container;
			// Storing the accepted phrases and removing the draft makes a later Initialize go
			// straight to the editor.
			container.Put(new SplittedTextData {
							ListOfPhrases = splittedTextList,
						});
			container.Remove<TextToSplittingData>();

			_splitEditor.Initialize();
		}

		[NotNull]
		private static IEnumerable<string> CheckTextSplitting([NotNull] IEnumerable<string> splittedText)
		{
			var result = new List<string>();
			// Capacities are gathered from every template slide, each slide's text elements taken
			// highest y first, with each capacity being the length of the element's template text.
			var kineticTemplate = Presentation.Current.Container.Get<DesignTemplate>() as KineticDesignTemplate;
			var symbolsInTextElements = new List<int>();

			foreach (var slide in kineticTemplate.Slides)
			{
				symbolsInTextElements.AddRange(slide.Elements
													.Where(item => item.Type == SlideElementType.Text)
													.OrderByDescending(item => item.Position.y)
													.Select(item => (item as TextSlideElement).Text.Length));
			}

			var splittedTextList = splittedText.ToList();

			for (var index = 0; index < splittedTextList.Count; index++)
			{
				var text = splittedTextList[index];
				// Phrase i is checked against capacity i modulo the total, so phrases cycle
				// through the template; with capacities [10, 20, 15], phrase 4 uses 4 % 3 = 1, a
				// limit of 20.
				var kineticTemplateElementNumber = index % symbolsInTextElements.Count;

				if (text.Length <= symbolsInTextElements[kineticTemplateElementNumber])
				{
					continue;
				}

				result.Add(text);
			}

			return result;
		}

		private void SplitTextAutomatically()
		{
			var text = InputFieldComponent.InputField.text;
			var splittedTextList = SplitKinetic(text).ToList();
			var container = Presentation.Current.Container;
			container.Put( new TextToSplittingData {ListOfPhrases = splittedTextList,});

			// Reloads the rewritten phrases into the input field; the user must press Next again
			// to have them checked.
			Initialize();
		}

		private IEnumerable<string> SplitKinetic(string textToSplit)
		{
			// Walks the template the same way as CheckTextSplitting, element by element, and moves
			// to the next slide after each slide's last element. A line that fits is emitted
			// whole. Otherwise the longest word-boundary prefix within the limit is emitted, and
			// the remainder stays first in the list for the next element.
			var splittedText = new List<string>(textToSplit.Split('\n'));
			var result = new List<string>();
			var slideNumberToOversplit = 0;
			var elementNumberToOversplit = 0;
			var kineticTemplate = Presentation.Current.Container.Get<DesignTemplate>() as KineticDesignTemplate;

			while (splittedText.Count > 0)
			{
				// Leading whitespace is dropped so a remainder cut at a space does not start with
				// it.
				var text = splittedText[0]
							.TrimStart();

				var slide = kineticTemplate.Slides[slideNumberToOversplit % kineticTemplate.Slides.Count];
				var textElementList = slide.Elements
												.Where(item => item.Type == SlideElementType.Text)
												.OrderByDescending(item => item.Position.y)
												.ToList();

				var textElement = textElementList.ElementAt(elementNumberToOversplit) as TextSlideElement;
				var maxLength = textElement.Text.Length;

				if (text.Length <= maxLength)
				{
					result.Add(text);
					splittedText.RemoveAt(0);
				}
				else
				{
					// With limit 10, "the quick brown fox" yields "the quick", and " brown fox" is
					// carried on to the next element.
					var divideResult = SplitByWord(text, maxLength);

					if (divideResult.Length == 0)
					{
						// With no usable word boundary, the line is cut at exactly maxLength;
						// "abcdefghij" with limit 4 gives "abcd" and carries "efghij".
						divideResult = text.Substring(0, maxLength);
					}
					result.Add(divideResult);

					splittedText[0] = text.Substring(divideResult.Length);
				}

				elementNumberToOversplit++;
				if (elementNumberToOversplit == textElementList.Count())
				{
					slideNumberToOversplit++;
					elementNumberToOversplit = 0;
				}
			}

			return result;
		}

		/// <summary>
		/// Splits text by word
		/// </summary>
		/// <param name="text">Splitting text</param>
		/// <param name="lengthMaxLimit">Limit of splitting part</param>
		/// <returns>Part of input text with length less or equal <paramref name="lengthMaxLimit"/></returns>
		private string SplitByWord(string text, int lengthMaxLimit)
		{
			var separatorSymbols = new[] {' ', '\t', '\v', '\n', '\r'};
			// A separator at index 0, or none at all, leaves no word prefix, so the caller falls
			// back to a hard cut.
			var lastIndex = text.LastIndexOfAny(separatorSymbols);
			// there are no any separator symbols
			if (lastIndex <= 0)
			{
				return String.Empty;
			}

			var part = text.Substring(0, lastIndex);

			var emptyPart = (part.Trim().Length == 0);
			if (emptyPart)
			{
				return String.Empty;
			}

			// Each recursion drops the last word until the prefix fits. For "the quick brown fox"
			// with limit 10, the cut at 15 gives "the quick brown", which is too long; the next
			// cut, at 9, gives "the quick".
			return part.Length <= lengthMaxLimit ? part : SplitByWord(part, lengthMaxLimit);
		}

		#endregion
	}
}
