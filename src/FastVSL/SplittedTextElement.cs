/*
 * One slide cell in the split editor, holding one input field per phrase, each cloned from a
 * template field. It reports edits and delete requests through callbacks that the editor sets, and
 * it resizes its height to its scroll content every frame.
 */
using System;
using System.Collections.Generic;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL
{
	public class SplittedTextElement : UIBehaviour
	{
		[FormerlySerializedAs("inputFieldComponent")]
		[SerializeField] private InputFieldMod _inputFieldComponent;
		[SerializeField] private float          _minimalHeight = 50f;
		[SerializeField] private float          _prefferedHeight = 150f;

		private SplittedTextEditor _editor;
		public Action<SplittedTextElement> OnDeleteElementCallback;
		public Action TextWasEditedCallback;

		private RectTransform _rectTransform;
		private RectTransform _contentRectTransform;

		private readonly List<InputField> _inputList = new List<InputField>();

		public void SetEmptyField()
		{
			_inputList.Clear();
			_inputList.Add(_inputFieldComponent.InputField);
			// With no data, the template field itself serves as the only input.
			_inputFieldComponent.InputField.onValueChanged.AddListener(OnTextChanged);
		}

		public void SetData([NotNull] IEnumerable<SplittedTextEditor.SentenceData> sentenceList)
		{
			_inputList.Clear();
			foreach (var sentenceData in sentenceList)
			{
				// Clones are placed beside the template, which is hidden once all fields are
				// created.
				var newInput = Instantiate(_inputFieldComponent, _inputFieldComponent.transform.parent);
				var inputField = newInput.InputField;

				_inputList.Add(inputField);

				// Kinetic fields are single-line; static fields accept newlines.
				inputField.lineType = !Presentation.Current.IsKineticModeEnabled ? 
										InputField.LineType.MultiLineNewline : InputField.LineType.SingleLine;
				inputField.characterLimit = sentenceData.MaxSentenceLenght;
				inputField.text = sentenceData.Sentence;
				inputField.onValueChanged.AddListener(OnTextChanged);
			}

			_inputFieldComponent.gameObject.SetActive(false);
		}

		#region Panel events

		[UsedImplicitly]
		public void DeleteElement()
		{
			if (OnDeleteElementCallback == null)
			{
				return;
			}

			OnDeleteElementCallback.Invoke(this);
		}

		#endregion

		public List<string> GetTextList()
		{
			var result = new List<string>();

			foreach (var input in _inputList)
			{
				// Texts are returned in field order, which is also the order SetData created them.
				result.Add(input.text);
			}

			return result;
		}

		private void OnTextChanged(string text)
		{
			if (TextWasEditedCallback == null)
			{
				return;
			}

			TextWasEditedCallback.Invoke();
		}

		#region Unity Event Functions

		protected override void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
			var scrollRect = GetComponentInChildren<ScrollRect>();
			_contentRectTransform = scrollRect.content.GetComponent<RectTransform>();
		}

		private void Update()
		{
			// In static mode the height is clamped between _minimalHeight and _prefferedHeight (50
			// and 150 by default), so a 200-unit content gives 150. In kinetic mode the height
			// follows the content exactly.
			_rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, !Presentation.Current.IsKineticModeEnabled ? 
																																Mathf.Clamp(_contentRectTransform.rect.height, _minimalHeight, _prefferedHeight) :
																																_contentRectTransform.rect.height);
		}

		#endregion
	}
}
