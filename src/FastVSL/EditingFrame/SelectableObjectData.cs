/*
 * Holds a value snapshot of a RectTransform's layout: position, anchors, pivot, z rotation and
 * size. A snapshot can be taken from a RectTransform or copied from another one. It can be written
 * into a Hashtable as strings under the *_PROPERTY_NAME keys and read back from such a table.
 * toObject and fromObject use the same keys and formats, so a table written by one can be read by
 * the other.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace FastVSL.EditingFrame
{
	public struct SelectableObjectData
	{
		public Vector2 RectPosition { get; set; }
		public Vector2 MinAnchor { get; set; }
		public Vector2 MaxAnchor { get; set; }
		public Vector2 Pivot { get; set; }
		public float RotationAngleZ { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }

		public const string RECT_POSITION_PROPERTY_NAME = "RectPosition";
		public const string ANCHOR_MIN_PROPERTY_NAME = "MinAnchor";
		public const string ANCHOR_MAX_PROPERTY_NAME = "MaxAnchor";
		public const string PIVOT_PROPERTY_NAME = "Pivot";
		public const string ANGLE_Z_PROPERTY_NAME = "RotationAngleZ";
		public const string WIDTH_PROPERTY_NAME = "Width";
		public const string HEIGHT_PROPERTY_NAME = "Height";

		/// <summary>
		/// The z of localPosition is dropped when it is stored as a Vector2. RotationAngleZ is the
		/// Euler z angle, which Unity reports in the range 0 to 360.
		/// </summary>
		public SelectableObjectData(RectTransform transform) : this()
		{
			RectPosition = transform.localPosition;
			MinAnchor = transform.anchorMin;
			MaxAnchor = transform.anchorMax;
			Pivot = transform.pivot;
			RotationAngleZ = transform.localRotation.eulerAngles.z;
			Width = transform.rect.width;
			Height = transform.rect.height;
		}

		public SelectableObjectData(SelectableObjectData source) : this()
		{
			RectPosition = source.RectPosition;
			MinAnchor = source.MinAnchor;
			MaxAnchor = source.MaxAnchor;
			Pivot = source.Pivot;
			RotationAngleZ = source.RotationAngleZ;
			Width = source.Width;
			Height = source.Height;
		}

		/// <summary>
		/// Hashtable.Add throws on a key that already exists, so the table must not already hold
		/// any of these seven names. Vectors are written as "x,y" with invariant formatting; for
		/// example, a RectPosition of (12.5, -3) becomes "12.5,-3".
		/// </summary>
		public void toObject (ref System.Collections.Hashtable value)
		{
			value.Add(RECT_POSITION_PROPERTY_NAME, string.Format(CultureInfo.InvariantCulture, "{0},{1}", RectPosition.x, RectPosition.y));
			value.Add(ANCHOR_MIN_PROPERTY_NAME, string.Format(CultureInfo.InvariantCulture, "{0},{1}", MinAnchor.x, MinAnchor.y));
			value.Add(ANCHOR_MAX_PROPERTY_NAME, string.Format(CultureInfo.InvariantCulture, "{0},{1}", MaxAnchor.x, MaxAnchor.y));
			value.Add(PIVOT_PROPERTY_NAME, string.Format(CultureInfo.InvariantCulture, "{0},{1}", Pivot.x, Pivot.y));
			// The three scalars are written with ToString in the current culture, and fromObject
			// parses them in the current culture as well.
			value.Add(ANGLE_Z_PROPERTY_NAME, RotationAngleZ.ToString());
			value.Add(WIDTH_PROPERTY_NAME, Width.ToString());
			value.Add(HEIGHT_PROPERTY_NAME, Height.ToString());
		}

		/// <summary>
		/// As a struct method, this changes the value in place, so calling it on a copy, such as
		/// one returned by a property, loses the result. A missing vector key makes Split fail on
		/// null, while a missing scalar key converts to 0.
		/// </summary>
		public void fromObject (System.Collections.Hashtable value)
		{
			string strVal = value[RECT_POSITION_PROPERTY_NAME] as string;
			string[] arrVal = strVal.Split(','); 
			RectPosition = new Vector2(System.Convert.ToSingle(arrVal[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(arrVal[1], CultureInfo.InvariantCulture));

            strVal = value[ANCHOR_MIN_PROPERTY_NAME] as string;
            arrVal = strVal.Split(','); 
            MinAnchor = new Vector2(System.Convert.ToSingle(arrVal[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(arrVal[1], CultureInfo.InvariantCulture));

            strVal = value[ANCHOR_MAX_PROPERTY_NAME] as string;
            arrVal = strVal.Split(','); 
            MaxAnchor = new Vector2(System.Convert.ToSingle(arrVal[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(arrVal[1], CultureInfo.InvariantCulture));

            strVal = value[PIVOT_PROPERTY_NAME] as string;
            arrVal = strVal.Split(','); 
            Pivot = new Vector2(System.Convert.ToSingle(arrVal[0], CultureInfo.InvariantCulture), System.Convert.ToSingle(arrVal[1], CultureInfo.InvariantCulture));

			RotationAngleZ = System.Convert.ToSingle(value[ANGLE_Z_PROPERTY_NAME]);
			Width = System.Convert.ToSingle(value[WIDTH_PROPERTY_NAME]);
			Height = System.Convert.ToSingle(value[HEIGHT_PROPERTY_NAME]);
		}

		public override string ToString()
		{
			// Debug text that shows position and size only.
			return $"x:{RectPosition.x}, y:{RectPosition.y}, w:{Width}, h:{Height}";
		}
	}
}
