/*
 * Lets a slide element inside a parent RectTransform be dragged, snapped to a 10-unit grid and
 * aligned to the parent's edges or centre, and reports new positions through its UnityEvents. Its
 * layout is kept in a TransformData snapshot. OnDrag and the alignment methods change the position
 * in that snapshot, push it back to the RectTransform with ApplyData, then refresh the selection
 * frame or the object's own anchors. The Begin methods store BackupData and the matching End
 * methods hand it to SlidesManager, so each Begin must run before its End.
 */
using System;
using FastVSL.Core;
using FastVSL.Presentations;
using FastVSL.UI.Slides;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace FastVSL.EditingFrame
{
#region Events

	[Serializable]
	public class MoveSelectableObjectEvent : UnityEvent<Vector3>
	{}

	[Serializable]
	public class RotateSelectableObjectEvent : UnityEvent<float>
	{}

	[Serializable]
	public class ResizeSelectableObjectEvent : UnityEvent<Vector2, Vector2, Vector2, Vector3>
	{}

#endregion

	// ReSharper disable once RedundantNameQualifier
	public class SelectableObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectElementHandler
	{
		[NotNull]
		public readonly MoveSelectableObjectEvent AlignmentSelectableObjectEvent = new MoveSelectableObjectEvent();
		[NotNull]
		public readonly MoveSelectableObjectEvent MoveToEvent = new MoveSelectableObjectEvent();
		[NotNull]
		public readonly ResizeSelectableObjectEvent ResizeEvent = new ResizeSelectableObjectEvent();
		[NotNull]
		public readonly RotateSelectableObjectEvent RotateEvent = new RotateSelectableObjectEvent();

		/// <summary>
		/// Grid step for snapping: a local x of 27 becomes RoundToInt(2.7) = 3, so 30, and 14
		/// becomes 10.
		/// </summary>
		private const int _CELL_SIZE = 10;

		/// <summary>
		/// The parent's RectTransform, used as the reference area for anchors and alignment.
		/// </summary>
		private RectTransform _baseImageRect;

		/// <summary>
		/// Pointer and object positions captured at drag start; OnDrag adds the total pointer delta
		/// to the start position instead of summing per-frame deltas.
		/// </summary>
		private Vector2 _beginDragEventPosition;

		private Vector3 _beginDragObjectPosition;


		private Vector3 _offsetAccumulator;
		private Vector3 _oldPosition;

		private TransformData _transformData;

		[NotNull]
		internal RectTransform FrameRect { get; private set; }

		[NotNull]
		public TransformData TransformData
		{
			get { return _transformData; }
			private set { _transformData = value; }
		}

		[NotNull]
		protected TransformData BackupData { get; private set; }


		public virtual void OnBeginDrag ( PointerEventData eventData )
		{
			//-- backup a copy of the current transformation data: OnDrag changes TransformData in place
			BackupData = new TransformData ( TransformData );

			_beginDragEventPosition = eventData.position;
			_beginDragObjectPosition = FrameRect.localPosition;
		}

		public virtual void OnDrag ( PointerEventData eventData )
		{
			// In kinetic mode the drag leaves the object where it is.
			if ( Presentation.Current.IsKineticModeEnabled )
				return;

			// Example: the drag began with the pointer at (100, 50) and the object at (0, 0); a
			// pointer at (130, 40) gives delta (30, -10) and a local position of (30, -10).
			var delta = eventData.position - _beginDragEventPosition;
			FrameRect.localPosition = _beginDragObjectPosition + new Vector3 ( delta.x, delta.y, 0 );
			if ( Configuration.Snapping.IsGridSnappingEnabled )
			{
				// Snapping rounds the dragged position to the nearest cell and sets z to 0.
				var x = Mathf.RoundToInt ( FrameRect.localPosition.x / _CELL_SIZE );
				var y = Mathf.RoundToInt ( FrameRect.localPosition.y / _CELL_SIZE );
				FrameRect.localPosition = new Vector3 ( x * _CELL_SIZE, y * _CELL_SIZE, 0 );
			}
			
			// The position is stored as a Vector2 and reapplied with the rest of the snapshot, so
			// RectTransform and TransformData agree before the frame is synced and listeners are
			// told.
			_transformData.RectPosition = FrameRect.localPosition;
			ApplyData ( _transformData );
			SyncTransformationFrame();

			MoveToEvent.Invoke ( FrameRect.localPosition );
		}

		public virtual void OnEndDrag ( PointerEventData eventData )
		{
			// Passes the snapshot taken in OnBeginDrag; the new position is already in
			// TransformData.
			SlidesManager.Instance.Move ( BackupData );
		}

		public virtual void OnSelectElement ( PointerEventData eventData )
		{
			SlidesManager.Instance.SelectedObject = this;
		}


		private void Awake ()
		{
			OnAwake();
		}

		protected void OnAwake ()
		{
			FrameRect = GetComponent<RectTransform>();
			// Requires the parent to have a RectTransform; anchors are then recomputed from the
			// current rect, which also creates the first TransformData.
			_baseImageRect = FrameRect.parent.GetComponent<RectTransform>();
			UpdateAnchors();
		}

		public virtual void OnLostFocus ()
		{}

		public void BeginChangeSize ()
		{
			//-- backup current transformation data
			BackupData = _transformData;
		}

		/// <summary>
		/// Passes what BeginChangeSize stored to SlidesManager.Resize, so BeginChangeSize must run
		/// first; BeginRotate and EndRotate pair the same way for Rotate.
		/// </summary>
		public void EndChangeSize ()
		{
			SlidesManager.Instance.Resize ( BackupData );
		}

		public void BeginRotate ()
		{
			BackupData = _transformData;
		}

		public void EndRotate ()
		{
			SlidesManager.Instance.Rotate ( BackupData );
		}

		public virtual void ApplyData ( [NotNull] TransformData data )
		{
			// Stores the given object itself, so later in-place changes callers make to it show up
			// in TransformData.
			TransformData = data;
			//-- since we use Awake() for initialization we must fetch FrameRect through GetComponent hardcore method
			FrameRect = GetComponent<RectTransform>();
			// Anchors are set before the sizes because SetSizeWithCurrentAnchors sizes relative to
			// the current anchors.
			FrameRect.anchorMin = data.MinAnchor;
			FrameRect.anchorMax = data.MaxAnchor;
			FrameRect.SetSizeWithCurrentAnchors ( RectTransform.Axis.Horizontal, data.Width );
			FrameRect.SetSizeWithCurrentAnchors ( RectTransform.Axis.Vertical, data.Height );
			FrameRect.localPosition = data.RectPosition;

			//-- only z angle
			var rotationVector = FrameRect.localRotation;
			var euler = rotationVector.eulerAngles;
			euler.z = data.RotationAngleZ;
			rotationVector.eulerAngles = euler;
			FrameRect.localRotation = rotationVector;
		}

		public void SyncTransformationFrame ()
		{
			// The selected object lets TransformFrameController move the shared frame onto it; any
			// other object only recomputes its own anchors.
			if ( SlidesManager.Instance.SelectedObject == this )
				TransformFrameController.Instance.SyncFrameWithSelectedObject ( gameObject );
			else
				//-- else update yourself
				UpdateAnchors();
		}

		private void UpdateAnchors ()
		{
			// Places the anchor box around the pivot, sized as the rect's fraction of the parent,
			// then restores width and height and takes a new snapshot. Example: width 200 in a
			// 1000-wide parent with pivot x 0.5 gives anchors 0.4 and 0.6.
			var width = FrameRect.rect.width;
			var height = FrameRect.rect.height;

			float x;
			float y;
			x = (float)( FrameRect.pivot.x - width / _baseImageRect.rect.width * 0.5 );
			y = (float)( FrameRect.pivot.y - height / _baseImageRect.rect.height * 0.5 );
			FrameRect.anchorMin = new Vector2 ( x, y );

			x = (float)( FrameRect.pivot.x + width / _baseImageRect.rect.width * 0.5 );
			y = (float)( FrameRect.pivot.y + height / _baseImageRect.rect.height * 0.5 );
			FrameRect.anchorMax = new Vector2 ( x, y );

			FrameRect.SetSizeWithCurrentAnchors ( RectTransform.Axis.Horizontal, width );
			FrameRect.SetSizeWithCurrentAnchors ( RectTransform.Axis.Vertical, height );

			TransformData = new TransformData ( FrameRect );
		}

		public void AlignmentLeft ()
		{
			// The bounds are the frame's rect in parent space, rotation included, and centre minus
			// min is half their width. A 1280-wide parent and 200-wide bounds give x = -640 + 100
			// = -540.
			var offset = RectTransformUtility.CalculateRelativeRectTransformBounds ( _baseImageRect, FrameRect );

			var position = (Vector3)_transformData.RectPosition;
			position.x = _baseImageRect.rect.width * -0.5f + ( offset.center.x - offset.min.x );
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();


			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}

		public void AlignmentCenterHorizontal ()
		{
			// Zero is the parent's local origin; y is kept.
			var position = (Vector3)_transformData.RectPosition;
			position.x = 0;
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();


			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}

		public void AlignmentRight ()
		{
			// center.x - max.x is minus half the bounds width, so a 1280-wide parent and 200-wide
			// bounds give x = 640 - 100 = 540.
			var offset = RectTransformUtility.CalculateRelativeRectTransformBounds ( _baseImageRect, FrameRect );

			var position = (Vector3)_transformData.RectPosition;
			position.x = _baseImageRect.rect.width * 0.5f + ( offset.center.x - offset.max.x );
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();


			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}

		public void AlignmentTop ()
		{
			// The same scheme on y: a 720-high parent and 100-high bounds give y = 360 - 50 = 310.
			var offset = RectTransformUtility.CalculateRelativeRectTransformBounds ( _baseImageRect, FrameRect );

			var position = (Vector3)_transformData.RectPosition;
			position.y = _baseImageRect.rect.height * 0.5f + ( offset.center.y - offset.max.y );
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();


			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}

		public void AlignmentCenterVertical ()
		{
			// Zero is the parent's local origin; x is kept.
			var position = (Vector3)_transformData.RectPosition;
			position.y = 0;
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();

			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}

		public void AlignmentBottom ()
		{
			// Mirror of AlignmentTop: the same sizes give y = -360 + 50 = -310.
			var offset = RectTransformUtility.CalculateRelativeRectTransformBounds ( _baseImageRect, FrameRect );

			var position = (Vector3)_transformData.RectPosition;
			position.y = _baseImageRect.rect.height * -0.5f + ( offset.center.y - offset.min.y );
			_transformData.RectPosition = position;
			ApplyData ( _transformData );

			SyncTransformationFrame();


			AlignmentSelectableObjectEvent.Invoke ( FrameRect.localPosition );
		}
	}
}
