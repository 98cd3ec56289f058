/*
 * Shows a preview of the hovered font-dropdown item, rendered in that font and placed over the
 * item's parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.DesignSettings
{
	public class DropdownFontViewer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private GameObject fontPreview;
		[SerializeField]
		private Text itemText;
		[SerializeField]
		private Text previewText;

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Strips the suffix that Unity's Object.ToString adds, e.g. "Arial (UnityEngine.Font)"
			// becomes "Arial".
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
