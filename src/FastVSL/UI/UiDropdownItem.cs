/*
 * Font list item that, on hover, shows a preview of its font at the item and hides it when the
 * pointer leaves.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI
{
    public class UiDropdownItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField, UsedImplicitly]
        private GameObject fontPreview;

        [SerializeField, UsedImplicitly]
        private Text itemText;

        [SerializeField, UsedImplicitly]
        private Text previewText;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The item text loses its " (UnityEngine.Font)" suffix before the lookup, e.g. "Title
            // (UnityEngine.Font)" becomes "Title".
            var fontName = itemText.text.Replace(" (UnityEngine.Font)", string.Empty);
            previewText.text = fontName;
            previewText.font = FontManager.Singleton.GetFont(fontName);
            fontPreview.SetActive(true);
            fontPreview.transform.position = itemText.transform.parent.position;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            fontPreview.SetActive(false);
        }
    }
}
