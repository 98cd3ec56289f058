/*
 * Target of the double click that DoubleClickEvent sends through ExecuteEvents.
 */
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
	public interface IDoubleClickHandler : IEventSystemHandler
	{
		void OnDoubleClick(PointerEventData eventData);
	}
}
