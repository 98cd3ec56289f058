/*
 * Receives a presentation cell's clicks (the extra button with a position, or the cell itself) and
 * its scroll events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FastVSL.UI.Dashboard
{
    public interface IPresenrationElementDelegate
    {
        void ExtraButtonClicked(IPresentationElement element, Vector3 position);
        void ElementClicked(IPresentationElement element);
        void ScrollEventReceived(BaseEventData data);
    }
}
