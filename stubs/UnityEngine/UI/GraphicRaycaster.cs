// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster (uGUI; not rebuilt): the active raycast-target graphics under this canvas whose
// rect holds the pointer position, topmost (last drawn) first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }
                return canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            Vector2 position = eventData.position;
            var hits = new List<Graphic>();
            foreach (Graphic graphic in graphics)
            {
                if (graphic == null || !graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null)
                {
                    continue;
                }
                // The point is mapped through InverseTransformPoint alone, with no camera. Unity
                // tests each rect with RectTransformUtility against eventCamera and also asks the
                // graphic's raycast filters, such as masks.
                Vector3 local = graphic.rectTransform.InverseTransformPoint(new Vector3(position.x, position.y, 0f));
                if (graphic.rectTransform.rect.Contains(new Vector2(local.x, local.y)))
                {
                    hits.Add(graphic);
                }
            }
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                var result = new RaycastResult
                {
                    gameObject = hits[i].gameObject,
                    module = this,
                    index = resultAppendList.Count,
                    depth = i
                };
                resultAppendList.Add(result);
            }
        }
    }
}
