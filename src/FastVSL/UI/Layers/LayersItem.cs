/*
 * One row of the layers panel, tied to a slide element. It shows a short text label or an image
 * thumbnail of the element, blocks the element while the row is dragged and selects it on pointer
 * down. After any reorderable list drops an entry, it sends its new sibling index to the slides
 * manager as the element's order.
 */
using FastVSL.SlideElements;
using FastVSL.UI.Slides;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using FastVSL.SlideElements.Datas;

namespace FastVSL.UI.Layers
{
    public class LayersItem : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] AspectRatioFitter fitter;
        [SerializeField] RawImage image;
        [SerializeField] Text label;
        [SerializeField] SlideElements.BaseSlideElementController obj;
        /// <summary>
        /// Every ReorderableList found at Awake; each row listens to all of them, so any drop makes
        /// every row report its position.
        /// </summary>
        ReorderableList[] lists;

       
        public void OnBeginDrag(PointerEventData eventData)
        {
            if(obj != null)
            {
                // IsBlocked stays set until OnEndDrag clears it.
                obj.IsBlocked = true;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if(obj != null)
            {
                obj.IsBlocked = false;
            }
        }

        void Awake()
        {
            // FindObjectsOfType returns only active objects, so lists activated later are not
            // subscribed.
            lists = FindObjectsOfType<ReorderableList>();  
            // on drop change order in slide
            foreach (ReorderableList list in lists)
            {
                list.OnElementDropped.AddListener(ElementDropped);
            }
        }

        void OnDestroy()
        {
            // Items are destroyed and rebuilt on every open, so each one stops listening when it goes.
            foreach (ReorderableList list in lists)
            {
                list.OnElementDropped.RemoveListener(ElementDropped);
            }
        }

        public void Initialize(BaseSlideElementController selectableObject)
        {
            if (selectableObject)
            {
                obj = selectableObject;
                obj.transform.SetSiblingIndex(selectableObject.transform.GetSiblingIndex());
                // show element name
                switch (selectableObject.Data.Type)
                {
                    case SlideElementType.Text:
                        image.gameObject.SetActive(false);
                        label.gameObject.SetActive(true);
                        var textData = selectableObject.Data as TextElementData;
                        // Labels keep at most the first 11 characters, e.g. "Hello wonderful"
                        // becomes "Text(Hello wonde)"; newlines and tabs turn into spaces so the
                        // label stays on one line.
                        var txt = textData.Text.Length <= 11 ? textData.Text : textData.Text.Substring(0, 11);
                        label.text = string.Format("Text({0})", txt.Replace("\n", " ").Replace("\t", " "));
                        break;
                    case SlideElementType.Image:
                        label.gameObject.SetActive(false);
                        image.gameObject.SetActive(true);
                        var elem = selectableObject as ImageElement;
                        image.texture = elem.Image;
                        var imageData = selectableObject.Data as ImageElementData;
                        // Width over height as a float, e.g. 1920 by 1080 gives about 1.78 for the
                        // fitter.
                        fitter.aspectRatio = imageData.TextureWidth*1.0f/imageData.TextureHeight;
                        break;
                    // Other element types only set the label text to the object's name; neither
                    // child is shown or hidden here.
                    default:
                        label.text = selectableObject.name;
                        break;
                }
            }
        }

        public void OnPointerDown(BaseEventData eventData)
        {
            // The selected element, if any, loses focus and the item's element is selected.
            if (SlidesManager.Instance.SelectedObject != null)
            {
                SlidesManager.Instance.SelectedObject.OnLostFocus();
            }
            SlidesManager.Instance.SelectedObject = obj;
        }

        private void ElementDropped(ReorderableList.ReorderableListEventStruct droppedStruct)
        {
            // The read is delayed by one frame's duration instead of happening inside the drop
            // event; Invoke finds the method by name, so renaming UpdateSiblingIndex breaks it
            // without a compile error.
            Invoke("UpdateSiblingIndex", Time.deltaTime);
        }

        private void UpdateSiblingIndex()
        {
            if (obj)
            {
                // The row's sibling index under the layers parent is passed as the element's new
                // order position.
                SlidesManager.Instance.ChangeElementOrder(obj, transform.GetSiblingIndex());
            }
        }
    }
}
