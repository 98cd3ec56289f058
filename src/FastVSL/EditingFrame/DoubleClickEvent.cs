/*
 * Lets ExecuteEvents send a double click: the delegate, created once and cached, validates the
 * event data as PointerEventData and calls OnDoubleClick.
 */
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
	public static class DoubleClickEvent
	{
		private static ExecuteEvents.EventFunction<IDoubleClickHandler> re;
		public static ExecuteEvents.EventFunction<IDoubleClickHandler> doubleClickHandler
		{
			get { return re ?? (re = Execute); }
		}

		private static void Execute(IDoubleClickHandler handler, BaseEventData eventData)
		{
			handler.OnDoubleClick(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
		}
	}
}
