/*
 * Forwards pointer input from a rendered view onto the slide's UI. Each public handler takes a
 * normalized position, scales it to 1280×720 canvas coordinates, raycasts with the configured
 * GraphicRaycaster and sends the matching EventSystem event. One SelectedObject field holds the
 * current target and a double-click flag. OnPointerDown sets or clears that field and
 * OnPointerClick raises the flag, while the drag handlers only forward to the stored target, so a
 * press must select an object before drags reach it. Each of the five pointer handlers returns
 * early while SlidesManager runs a bulk action or Interactable is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.EditingFrame
{
	internal class RenderCanvas : MonoBehaviour
	{
		[SerializeField]
		[FormerlySerializedAs("raycaster")]
		private GraphicRaycaster _raycaster;

		/// <summary>
		/// A mutable struct held by value, so it is changed only through this field; a copy in a
		/// local would not write back. Its default state has no target and no double click.
		/// </summary>
		private SelectedObject _selectedRenderObject;


		/// <summary>
		/// Assigned in Awake, so it holds the most recently woken instance and is read only after a
		/// RenderCanvas has woken.
		/// </summary>
		[NotNull]
		internal static RenderCanvas Instance { get; private set; }

		/// <summary>
		/// Defaults to true; while it is false every pointer handler ignores input.
		/// </summary>
		internal bool Interactable { [UsedImplicitly] private get; set; } = true;


		private void Awake ()
		{
			Instance = this;
		}

		private void OnEnable ()
		{
			// Subscribing through the static field means slide changes reach this canvas only
			// while it is enabled.
			SlidesManager.OnSlideEvent =
				(UnityAction<SlideEvent>)Delegate.Combine ( SlidesManager.OnSlideEvent, new UnityAction<SlideEvent> ( DidChangeSlide ) );
		}

		private void OnDisable()
		{
			// Delegate.Remove matches by target and method, so this new delegate removes the one
			// added in OnEnable.
			SlidesManager.OnSlideEvent =
				(UnityAction<SlideEvent>)Delegate.Remove ( SlidesManager.OnSlideEvent, new UnityAction<SlideEvent> ( DidChangeSlide ) );
		}

		private void DidChangeSlide ( SlideEvent slideEvent )
		{
			// Only a slide becoming selected matters; other slide events leave the selection
			// alone.
			if ( ! slideEvent.IsSlideBecameSelected )
				return;

			// Lost focus is sent before Clear because LostFocusEvent reads the current target.
			LostFocusEvent();
			_selectedRenderObject.Clear();
		}

		[UsedImplicitly]
		public void OnBeginDrag ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			// No raycast is made here: begin-drag goes to the stored target wherever the pointer
			// is, and only when that target carries a SelectableObject.
			if ( SlidesManager.Instance.BulkAction || ! Interactable || _selectedRenderObject.Target == null )
				return;

			var eventData = GeneratePointerEventData ( normalizedPosition, recivedEventData );
			var currentSelectableObject = _selectedRenderObject.Target.GetComponent<SelectableObject>();
			if ( currentSelectableObject != null )
				ExecuteEvents.Execute ( _selectedRenderObject.Target,
										eventData,
										ExecuteEvents.beginDragHandler );
		}

		[UsedImplicitly]
		public void OnDrag ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			if ( _selectedRenderObject.Target == null || SlidesManager.Instance.BulkAction || ! Interactable )
				return;

			var eventData = GeneratePointerEventData ( normalizedPosition, recivedEventData );
			var results = new List<RaycastResult>();
			// The raycast only fills the event's raycast fields; the drag is still sent to the
			// stored target even when another object or nothing is hit.
			_raycaster.Raycast ( eventData, results );
			if ( results.Count > 0 )
			{
				eventData.pointerCurrentRaycast = results[0];
				eventData.pointerPressRaycast = results[0];
			}
			ExecuteEvents.Execute ( _selectedRenderObject.Target,
									eventData,
									ExecuteEvents.dragHandler );
		}

		[UsedImplicitly]
		public void OnEndDrag ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			if ( _selectedRenderObject.Target == null || SlidesManager.Instance.BulkAction || ! Interactable )
				return;

			var eventData = GeneratePointerEventData ( normalizedPosition, recivedEventData );
			var results = new List<RaycastResult>();
			_raycaster.Raycast ( eventData, results );
			if ( results.Count > 0 )
			{
				eventData.pointerCurrentRaycast = results[0];
				eventData.pointerPressRaycast = results[0];
			}
			ExecuteEvents.Execute ( _selectedRenderObject.Target,
									eventData,
									ExecuteEvents.endDragHandler );
		}

		[UsedImplicitly]
		public void OnPointerClick ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			if ( SlidesManager.Instance.BulkAction || ! Interactable )
				return;

			var eventData = GeneratePointerEventData ( normalizedPosition, recivedEventData );
			var results = new List<RaycastResult>();
			_raycaster.Raycast ( eventData, results );
			// Clicks on empty space or on objects without SelectableObject do nothing here;
			// dropping the selection is left to OnPointerDown.
			if ( results.Count <= 0 )
				return;
			eventData.pointerCurrentRaycast = results[0];
			eventData.pointerPressRaycast = results[0];

			var selectableObject = results[0].gameObject.GetComponent<SelectableObject>();
			if ( selectableObject == null )
				return;
			// A repeated click on the object already selected fires the double-click handler at
			// once; on any selectable hit the flag is raised so a later press on an input field
			// can pass through to it.
			if ( recivedEventData.clickCount > 1 )
			{
				if ( _selectedRenderObject.Target == results[0].gameObject )
				{
					//-- this case is requared to call double click method directly on already selected objects
					ExecuteEvents.Execute ( results[0].gameObject,
											eventData,
											DoubleClickEvent.doubleClickHandler );
				}
				_selectedRenderObject.DoubleClick = true;
			}
		}

		[UsedImplicitly]
		public void OnPointerDown ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			if ( SlidesManager.Instance.BulkAction || ! Interactable )
				return;

			var eventData = GeneratePointerEventData ( normalizedPosition, recivedEventData );
			var results = new List<RaycastResult>();
			_raycaster.Raycast ( eventData, results );

			if ( results.Count > 0 )
			{
				if ( results[0].gameObject.GetComponent<SelectableObject>() != null )
				{
					eventData.pointerCurrentRaycast = results[0];
					eventData.pointerPressRaycast = results[0];

					var inputField = results[0].gameObject.GetComponent<InputField>();
					var selectableObject = results[0].gameObject.GetComponent<SelectableObject>();

					// On a press on a new object, input fields get no EventSystem selection on
					// this first press and SelectElementEvent lets the object register itself with
					// SlidesManager. The old target loses focus before Target is replaced, since
					// LostFocusEvent reads the old value.
					if ( _selectedRenderObject.Target != results[0].gameObject )
					{
						if ( inputField == null )
							EventSystem.current.SetSelectedGameObject ( results[0].gameObject );
						if ( selectableObject != null )
							ExecuteEvents.Execute ( results[0].gameObject, eventData, SelectElementEvent.selectElementHandler );
						else
							SlidesManager.Instance.SelectedObject = null;
						LostFocusEvent();
						_selectedRenderObject.DoubleClick = false;
						_selectedRenderObject.Target = results[0].gameObject;
					}
					else if ( inputField != null && _selectedRenderObject.DoubleClick )
					{
						// A press on the already selected input field after a double click gives
						// it EventSystem selection and forwards pointer-down once the frame ends;
						// any other press on the selected object does nothing.
						EventSystem.current.SetSelectedGameObject ( results[0].gameObject );
						StartCoroutine ( ExecuteEventOnNextFrame ( () => ExecuteEvents.Execute ( results[0].gameObject,
																								 eventData,
																								 ExecuteEvents.pointerDownHandler ) ) );
					}
					return;
				}
				//-- if none of previosly retrun called
			}
			// Reached when nothing was hit or the top hit has no SelectableObject: the selection
			// is dropped both here and in SlidesManager.
			LostFocusEvent();
			_selectedRenderObject.Clear();

			SlidesManager.Instance.SelectedObject = null;
		}

		private void LostFocusEvent ()
		{
			if ( _selectedRenderObject.Target == null )
				return;
			var currentSelectableObject = _selectedRenderObject.Target.GetComponent<SelectableObject>();
			if ( currentSelectableObject != null )
				currentSelectableObject.OnLostFocus();
		}

		private static IEnumerator ExecuteEventOnNextFrame ( UnityAction eventToExecute )
		{
			// WaitForEndOfFrame resumes after the current frame is rendered, then the action runs
			// once.
			yield return new WaitForEndOfFrame();
			eventToExecute();
		}

		[NotNull]
		private static PointerEventData GeneratePointerEventData ( Vector2 normalizedPosition, PointerEventData recivedEventData )
		{
			//-- ReferenceResolution is hardcoded to (1280; 720) since the entire syncrio is based on this parameters (at the moment) too
			var position = new Vector2 ( normalizedPosition.x * 1280, normalizedPosition.y * 720 );
			// Builds a new event that copies only button and click count; normalized (0.5, 0.25)
			// becomes (640, 180), and the press position is set equal to it.
			var temp = new PointerEventData ( EventSystem.current )
			{
				button = recivedEventData.button,
				clickCount = recivedEventData.clickCount,

				position = position
			};

			temp.pressPosition = temp.position;

			return temp;
		}

		internal void SelectObject ( GameObject obj )
		{
			// Sets the target without sending lost focus to the previous one or a select event to
			// the new one, and resets the double-click flag.
			_selectedRenderObject.Target = obj;
			_selectedRenderObject.DoubleClick = false;
		}

		private struct SelectedObject
		{
			internal GameObject Target;
			internal bool DoubleClick;

			internal void Clear ()
			{
				Target = null;
				DoubleClick = false;
			}
		}
	}
}
