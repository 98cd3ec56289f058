/*
 * Supplies a cached ExecuteEvents function that calls OnSelectElement on ISelectElementHandler
 * targets, validating the event data as PointerEventData.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
	public static class SelectElementEvent
	{
		private static ExecuteEvents.EventFunction<ISelectElementHandler> re;
		public static ExecuteEvents.EventFunction<ISelectElementHandler> selectElementHandler
		{
			get { return re ?? (re = Execute); }
		}

		private static void Execute(ISelectElementHandler handler, BaseEventData eventData)
		{
			handler.OnSelectElement(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
		}
	}
}
