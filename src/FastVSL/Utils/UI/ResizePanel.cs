/*
 * Lets a user resize a parent panel by dragging this handle. Awake takes the panel from the parent
 * and the limiting area from the grandparent. OnBeginDrag records the starting size and pointer,
 * and each OnDrag applies the offset from that start, clamped between minSize and the root's size.
 * While enabled, it clamps again after each screen resolution change and swaps the cursor when the
 * pointer is over the handle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace FastVSL.Utils.UI
{
	public class ResizePanel : MonoBehaviour, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler,
	                           IBeginDragHandler
	{
		[SerializeField]
		private Texture2D cursor;

		[SerializeField]
		private Vector2 minSize = new Vector2(100, 100);

		/// <summary>
		/// Set in Awake to the centre of the cursor texture.
		/// </summary>
		private Vector2 cursorHotSpot;

		private Vector2 originalLocalPointerPosition;

		private Vector2 originalSizeDelta;

		private RectTransform panelRectTransform;

		private RectTransform rootWindowRectTransform;

		public void OnBeginDrag(PointerEventData eventData)
		{
			originalSizeDelta = panelRectTransform.sizeDelta;
			// Records the starting size and pointer position, both in the panel's local space, so
			// that OnDrag works from a fixed origin and errors do not build up.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform, eventData.position,
			                                                        eventData.pressEventCamera,
			                                                        out originalLocalPointerPosition);
		}

		public void OnDrag(PointerEventData data)
		{
			if (panelRectTransform == null)
			{
				return;
			}

			Vector2 localPointerPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform, data.position,
			                                                        data.pressEventCamera,
			                                                        out localPointerPosition);
			Vector3 offsetToOriginal = localPointerPosition - originalLocalPointerPosition;

			// Y is negated so that dragging down makes the panel taller. For example, a start size
			// of (300,200) and a pointer offset of (50,-40) give (350,240), which is then clamped.
			Vector2 sizeDelta = originalSizeDelta + new Vector2(offsetToOriginal.x, -offsetToOriginal.y);
			sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, minSize.x, rootWindowRectTransform.rect.width),
			                        Mathf.Clamp(sizeDelta.y, minSize.y, rootWindowRectTransform.rect.height));

			panelRectTransform.sizeDelta = sizeDelta;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			// The cursor is only reset if the drag ends outside this handle; otherwise the custom
			// cursor stays because the pointer is still over it.
			if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), eventData.position))
			{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// While this handle is the pressed object, enter and exit events leave the cursor
			// unchanged, so it does not flicker during a drag.
			if (eventData.pointerPress != gameObject)
			{
				Cursor.SetCursor(cursor, cursorHotSpot, CursorMode.Auto);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (eventData.pointerPress != gameObject)
			{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}

		private void Awake()
		{
			panelRectTransform = transform.parent.GetComponent<RectTransform>();
			rootWindowRectTransform = transform.parent.parent.GetComponent<RectTransform>();
			// Requires the cursor texture and at least two ancestors with RectTransforms.
			cursorHotSpot = new Vector2(cursor.width * 0.5f, cursor.height * 0.5f);
		}

		private void OnEnable()
		{
			// Clamps once on enable, because the root may have changed size while this was
			// disabled.
			ClampWindowSize();
			WindowSize.Instance.OnScreenResolutionChanged.AddListener(ClampWindowSizeAsync);
		}

		private void OnDisable()
		{
			WindowSize.Instance.OnScreenResolutionChanged.RemoveListener(ClampWindowSizeAsync);
		}

		private void ClampWindowSize()
		{
			if (panelRectTransform == null)
			{
				return;
			}

			Vector2 sizeDelta = panelRectTransform.sizeDelta;
			sizeDelta = new Vector2(Mathf.Clamp(sizeDelta.x, minSize.x, rootWindowRectTransform.rect.width),
			                        Mathf.Clamp(panelRectTransform.sizeDelta.y, minSize.y,
			                                    rootWindowRectTransform.rect.height));

			panelRectTransform.sizeDelta = sizeDelta;
		}

		/// <summary>
		/// Clamping waits until the end of the frame, presumably so the root rect has its new size.
		/// </summary>
		private void ClampWindowSizeAsync()
		{
			StartCoroutine(DoActionAfterFrame(ClampWindowSize));
		}

		private IEnumerator DoActionAfterFrame(UnityAction action)
		{
			if (action != null)
			{
				yield return new WaitForEndOfFrame();
				action();
			}
		}
	}
}
