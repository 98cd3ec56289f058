/*
 * ExecuteEvents target for selecting an element, given the pointer's event data.
 */
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
	public interface ISelectElementHandler : IEventSystemHandler
	{
		void OnSelectElement(PointerEventData eventData);
	}
}
