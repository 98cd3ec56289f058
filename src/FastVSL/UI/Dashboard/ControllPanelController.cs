/*
 * Singleton that places the shared context panel beside a dashboard item. ShowControlPanel
 * activates the panel and its mask, assigns the delegate, and moves the anchor to the given world
 * position expressed in content space. Drawing the anchor last puts it above its siblings. One of
 * four layouts is then picked by testing the panel against the viewport size. Scrolling passes the
 * event on to the scroll rect and hides both panel and mask.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.Dashboard
{
    public class ControllPanelController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform contentRectTransform;

        [SerializeField]
        private ControllPanel controllPanel;

        [SerializeField]
        private RectTransform controllPanelAnchorRectTransform;

        [SerializeField]
        private GameObject controllPanelMask;

        [SerializeField]
        private RectTransform controllPanelRectTransform;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private RectTransform viewportRectTransform;

        public static ControllPanelController Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void ShowControlPanel([NotNull] IControlPanelDelegate panelDelegate, Vector3 position)
        {
            controllPanel.gameObject.SetActive(true);
            controllPanel.Delegate = panelDelegate;
            controllPanelMask.SetActive(true);
            controllPanelAnchorRectTransform.transform.SetAsLastSibling();
            // The world position is converted into content-local space, so the anchor moves with
            // the scrolled content.
            controllPanelAnchorRectTransform.localPosition =
                contentRectTransform.InverseTransformPoint(position);
            SetAnchorPosition();
        }

        /// <summary>
        /// Measures the panel where it sits now, in viewport-local space. For example, with an
        /// 800-wide viewport, a 200-wide panel at x = 700 gives 900 &gt; 800, so a right variant is
        /// chosen; the height test then picks top or bottom the same way.
        /// </summary>
        private ElementAnchor GetElementAnchorPosition()
        {
            var viewportRect = viewportRectTransform.rect;
            var viewportWidth = viewportRect.width;
            var viewportHeight = viewportRect.height;

            var controllPanelPosition =
                viewportRectTransform.InverseTransformPoint(controllPanelRectTransform.position);

            if (Mathf.Abs(controllPanelPosition.x) + controllPanelRectTransform.rect.width > viewportWidth)
            {
                return Mathf.Abs(controllPanelPosition.y) + controllPanelRectTransform.rect.height > viewportHeight
                    ? ElementAnchor.BottomRight
                    : ElementAnchor.TopRight;
            }

            return Mathf.Abs(controllPanelPosition.y) + controllPanelRectTransform.rect.height > viewportHeight
                ? ElementAnchor.BottomLeft
                : ElementAnchor.TopLeft;
        }

        private void SetAnchorPosition()
        {
            switch (GetElementAnchorPosition())
            {
                case ElementAnchor.TopLeft:
                    SetTopLeftAnchor();
                    break;
                case ElementAnchor.TopRight:
                    SetTopRightAnchor();
                    break;
                case ElementAnchor.BottomLeft:
                    SetBottomLeftAnchor();
                    break;
                case ElementAnchor.BottomRight:
                    SetBottomRightAnchor();
                    break;
            }
        }

        /// <summary>
        /// Each layout anchors to the parent's (1, 0) corner; the pivot decides which panel corner
        /// sits there. Here (0, 1) puts the panel's top-left corner on that point.
        /// </summary>
        private void SetBottomRightAnchor()
        {
            controllPanelRectTransform.anchorMin = Vector2.right;
            controllPanelRectTransform.anchorMax = Vector2.right;
            controllPanelRectTransform.pivot = Vector2.up;
            controllPanelRectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Pivot (1, 1) puts the panel's top-right corner on the anchor point.
        /// </summary>
        private void SetBottomLeftAnchor()
        {
            controllPanelRectTransform.anchorMin = Vector2.right;
            controllPanelRectTransform.anchorMax = Vector2.right;
            controllPanelRectTransform.pivot = Vector2.one;
            controllPanelRectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Pivot (0, 0) puts the panel's bottom-left corner on the anchor point, shifted 50 units
        /// down.
        /// </summary>
        private void SetTopRightAnchor()
        {
            controllPanelRectTransform.anchorMin = Vector2.right;
            controllPanelRectTransform.anchorMax = Vector2.right;
            controllPanelRectTransform.pivot = Vector2.zero;
            controllPanelRectTransform.anchoredPosition = new Vector2(0.0f, -50f);
        }

        /// <summary>
        /// Pivot (1, 0) puts the panel's bottom-right corner on the anchor point, shifted 50 units
        /// down.
        /// </summary>
        private void SetTopLeftAnchor()
        {
            controllPanelRectTransform.anchorMin = Vector2.right;
            controllPanelRectTransform.anchorMax = Vector2.right;
            controllPanelRectTransform.pivot = Vector2.right;
            controllPanelRectTransform.anchoredPosition = new Vector2(0.0f, -50f);
        }

        /// <summary>
        /// The event must be a PointerEventData; it is forwarded so the list keeps scrolling under
        /// the mask, and the open panel is dismissed.
        /// </summary>
        public void OnScroll(BaseEventData data)
        {
            scrollRect.OnScroll((PointerEventData)data);
            controllPanel.gameObject.SetActive(false);
            controllPanelMask.SetActive(false);
        }
    }
}
