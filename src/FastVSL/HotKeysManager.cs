/*
 * Polls GUI events for Ctrl+Shift+Z (redo), Ctrl+Z (undo) and Delete or Backspace, routing the
 * first two to UndoController and the last to the static OnDeletePressed handler.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FastVSL
{
	public class HotKeysManager : MonoBehaviour
	{
		private float _timeOfLastEvent;

		public static UnityAction OnDeletePressed;

		private void OnGUI()
		{
			// Any event within 0.2 s of the last undo or redo is ignored, delete included; only
			// undo and redo set this time.
			if (_timeOfLastEvent + 0.2f >= Time.time)
			{
				return;
			}

			Event curEvent = Event.current;

			if (!UndoRedo(curEvent))
			{
				Delete(curEvent);
			}
		}

		private bool UndoRedo(Event curEvent)
		{
			// Redo is tested before undo, and an event that matches neither falls through to the
			// delete check.
			if (curEvent.Equals(Event.KeyboardEvent("^#z")))
			{
				_timeOfLastEvent = Time.time;
				EventSystem.current.SetSelectedGameObject(gameObject, new BaseEventData(EventSystem.current));
				UndoController.Singleton.Redo();
				return true;
			}

			if (curEvent.Equals(Event.KeyboardEvent("^z")))
			{
				_timeOfLastEvent = Time.time;
				EventSystem.current.SetSelectedGameObject(gameObject, new BaseEventData(EventSystem.current));
				UndoController.Singleton.Undo();
				return true;
			}

			return false;
		}

		private bool Delete(Event curEvent)
		{
			bool isEventCatch = false;

			if (curEvent.Equals(Event.KeyboardEvent(KeyCode.Delete.ToString())) || curEvent.Equals(Event.KeyboardEvent(KeyCode.Backspace.ToString())))
			{
				OnDeletePressed.Invoke();
				isEventCatch = true;
			}

			return isEventCatch;
		}
	}
}
