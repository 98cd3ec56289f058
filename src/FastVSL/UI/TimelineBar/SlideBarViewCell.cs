using FastVSL.UI.Common.LoopScrollView;
using FastVSL.UI.Slides;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.TimelineBar
{
    /// <summary>
    /// One slide as a block on the timeline, as wide as its duration at the current zoom; a click is passed to the
    /// listener.
    /// </summary>
    public class SlideBarViewCell : MonoBehaviour, ILoopScrollViewCell, IPointerClickHandler
    {
        public interface ISlideBarCellListener
        {
            void DoClick(SlideBarViewCell sender);
        }

        [SerializeField] private Text _slideNumberText;

        public SlideData Data { get; set; }
        public int Sibling { get; set; }
        public ISlideBarCellListener Listener { private get; set; }

        // Order is zero-based, so Order 0 is shown as 1.
        public int SlideNumber
        {
            set { _slideNumberText.text = (value + 1).ToString(); }
        }

        public Transform View { get { return transform; } }
        public string ReuseIdentifier { get { return null; } }
        public LoopScrollViewController Controller { get; set; }

        public void SetSize(float width)
        {
            ((RectTransform) transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Listener != null)
            {
                Listener.DoClick(this);
            }
        }
    }
}
