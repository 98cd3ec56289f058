/*
 * InputField that reports an appended string to onValueChanged once, after the whole append, and
 * stores the caret position in FixedCaretPosition when focus leaves.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL
{
	public class InputFieldFix : InputField
	{
		private bool _needSetupCaret;

		public int FixedCaretPosition;

		protected override void Append(string input)
		{
			// The listeners are detached while base.Append runs, so it raises no change events;
			// they are then restored and invoked once with the final text.
			OnChangeEvent valueChanged = onValueChanged;
			onValueChanged = null;
			base.Append(input);
			onValueChanged = valueChanged;
			onValueChanged.Invoke(text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			_needSetupCaret = true;
			base.OnSelect(eventData);
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (_needSetupCaret)
			{
				_needSetupCaret = false;
			}

			base.OnPointerClick(eventData);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			FixedCaretPosition = caretPosition;
			base.OnDeselect(eventData);
		}
	}
}
