/*
 * Builds the layers panel: when its accordion section opens, it destroys the existing rows and
 * creates one LayersItem row for each element of the selected slide, watermark elements excluded,
 * ordered by each element's Data.Order. The last instance to run Awake is published in the static
 * Instance, through which other code can request a rebuild with UpdateElementOrderAccordition.
 * That rebuild happens only while the section is open.
 */
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using FastVSL.SlideElements;
using FastVSL.UI.Slides;

namespace FastVSL.UI.Layers
{
    public class LayersControler : MonoBehaviour
    {
        public static LayersControler Instance = null;

        public AccordionElement AccordionElement { get { return accordionElement; } }
        public LayoutElement LayoutElementOfLayers { get { return layoutElementOfLayers; } }
        
        [SerializeField]
	    private AccordionElement accordionElement;
        [SerializeField]
        private LayoutElement layoutElementOfLayers;
        [SerializeField]
        private Transform parent;
        [SerializeField]
        private LayersItem template;


        private void Awake()
        {
            Instance = this;
            accordionElement.AccorditionOpenEvent.AddListener(OnAccorditionOpen);
        }      

        public void OnAccorditionOpen()
        {
            // Without a parent there is nowhere to put rows, so nothing is cleared or built.
            if (!parent)
            {
                return;
            }
            // Destroy takes effect at the end of the frame, so the old rows still exist while the
            // new ones are created.
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }

            if (SlidesManager.Instance.SelectedSlide != null)
            {
                // OrderBy sorts ascending and is stable, so elements with equal Order keep their
                // list order.
                var sortedElements = SlidesManager.Instance.SelectedSlide.ElementList.OrderBy(element => element.Data.Order);
                foreach (BaseSlideElementController element in sortedElements)
                {
                    // create item and asign if differnce from watermark
                    if (!(element is WatermarkElement))
                    {
                        // Each clone is added under parent in sorted order; watermark elements get
                        // no row.
                        var item = Instantiate(template, parent).GetComponent<LayersItem>();
                        if (item != null)
                        {
                            item.Initialize(element);
                        }
                    }
                }
            }
        }

        internal void UpdateElementOrderAccordition()
        {
            if(AccordionElement.isOn)
            {
                // A preferred height of -1 makes the layout ignore this value, so the panel can
                // size itself to the rebuilt rows.
                LayoutElementOfLayers.preferredHeight = -1;
                OnAccorditionOpen();
            }
        }
    }
}
