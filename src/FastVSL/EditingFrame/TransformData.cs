/*
 * Holds a serializable snapshot of a RectTransform's layout (local position, anchors, pivot, z
 * rotation and size) and converts it to and from a Hashtable of strings. Vector fields are written
 * as "x,y" and scalars as single numbers, all in invariant culture, and FromObject parses the same
 * keys back.
 */
using System;
using System.Collections;
using System.Globalization;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.EditingFrame
{
	[Serializable]
	public class TransformData
	{
		/// <summary>
		/// Keys of the Hashtable; ToJson and FromObject must use the same names.
		/// </summary>
		private const string _RECT_POSITION_PROPERTY_NAME = "RectPosition";
		private const string _ANCHOR_MIN_PROPERTY_NAME = "MinAnchor";
		private const string _ANCHOR_MAX_PROPERTY_NAME = "MaxAnchor";
		private const string _PIVOT_PROPERTY_NAME = "Pivot";
		private const string _ANGLE_Z_PROPERTY_NAME = "RotationAngleZ";
		private const string _WIDTH_PROPERTY_NAME = "Width";
		private const string _HEIGHT_PROPERTY_NAME = "Height";

		public Vector2 RectPosition;
		public Vector2 MinAnchor;
		public Vector2 MaxAnchor;
		public Vector2 Pivot;
		public float RotationAngleZ;
		public float Width;
		public float Height;

		public TransformData ()
		{}

		/// <summary>
		/// RectPosition takes the x and y of localPosition and drops z; width and height come from
		/// rect, not sizeDelta.
		/// </summary>
		public TransformData ( [NotNull] RectTransform transform ) : this()
		{
			this.RectPosition = transform.localPosition;
			this.MinAnchor = transform.anchorMin;
			this.MaxAnchor = transform.anchorMax;
			this.Pivot = transform.pivot;

			this.RotationAngleZ = transform.localRotation.eulerAngles.z;
			this.Width = transform.rect.width;
			this.Height = transform.rect.height;
		}

		/// <summary>
		/// Copies every field; all are value types, so the copy does not change when the source
		/// does.
		/// </summary>
		public TransformData ( [NotNull] TransformData source ) : this()
		{
			this.RectPosition = source.RectPosition;
			this.MinAnchor = source.MinAnchor;
			this.MaxAnchor = source.MaxAnchor;
			this.Pivot = source.Pivot;

			this.RotationAngleZ = source.RotationAngleZ;
			this.Width = source.Width;
			this.Height = source.Height;
		}

		[NotNull]
		public Hashtable ToJson ()
		{
			var info = new Hashtable();
			// Invariant culture keeps the decimal point a period, so the comma can separate x and
			// y: (12.5, -3) is written as "12.5,-3".
			info.Add ( _RECT_POSITION_PROPERTY_NAME,
					   FormattableString.Invariant ( $"{this.RectPosition.x},{this.RectPosition.y}" ) );
			info.Add ( _ANCHOR_MIN_PROPERTY_NAME,
					   FormattableString.Invariant ( $"{this.MinAnchor.x},{this.MinAnchor.y}" ) );
			info.Add ( _ANCHOR_MAX_PROPERTY_NAME,
					   FormattableString.Invariant ( $"{this.MaxAnchor.x},{this.MaxAnchor.y}" ) );
			info.Add ( _PIVOT_PROPERTY_NAME,
					   FormattableString.Invariant ( $"{this.Pivot.x},{this.Pivot.y}" ) );
			info.Add ( _ANGLE_Z_PROPERTY_NAME,
					   this.RotationAngleZ.ToString ( CultureInfo.InvariantCulture ) );
			info.Add ( _WIDTH_PROPERTY_NAME,
					   this.Width.ToString ( CultureInfo.InvariantCulture ) );
			info.Add ( _HEIGHT_PROPERTY_NAME,
					   this.Height.ToString ( CultureInfo.InvariantCulture ) );
			return info;
		}

		public static TransformData FromObject ( [NotNull] Hashtable value )
		{
			var transformData = new TransformData();
			string valueString;
			string[] separatedValueString;

			// Each vector key must hold a string with at least two comma-separated parts. A
			// missing or non-string value gives null and Split throws, and too few parts throw on
			// the index.
			valueString = value[_RECT_POSITION_PROPERTY_NAME] as string;
			separatedValueString = valueString.Split(',');
			transformData.RectPosition = new Vector2 ( Convert.ToSingle ( separatedValueString[0], CultureInfo.InvariantCulture ),
													   Convert.ToSingle ( separatedValueString[1], CultureInfo.InvariantCulture ) );

			valueString = value[_ANCHOR_MIN_PROPERTY_NAME] as string;
			separatedValueString = valueString.Split(',');
			transformData.MinAnchor = new Vector2 ( Convert.ToSingle ( separatedValueString[0], CultureInfo.InvariantCulture ),
													Convert.ToSingle ( separatedValueString[1], CultureInfo.InvariantCulture ) );

			valueString = value[_ANCHOR_MAX_PROPERTY_NAME] as string;
			separatedValueString = valueString.Split(',');
			transformData.MaxAnchor = new Vector2 ( Convert.ToSingle ( separatedValueString[0], CultureInfo.InvariantCulture ),
													Convert.ToSingle ( separatedValueString[1], CultureInfo.InvariantCulture ) );

			valueString = value[_PIVOT_PROPERTY_NAME] as string;
			separatedValueString = valueString.Split(',');
			transformData.Pivot = new Vector2 ( Convert.ToSingle ( separatedValueString[0], CultureInfo.InvariantCulture ),
												Convert.ToSingle ( separatedValueString[1], CultureInfo.InvariantCulture ) );

			// Scalars go through Convert.ToSingle, which also accepts numeric values and turns a
			// missing key (null) into 0.
			transformData.RotationAngleZ = Convert.ToSingle ( value[_ANGLE_Z_PROPERTY_NAME], CultureInfo.InvariantCulture );
			transformData.Width = Convert.ToSingle ( value[_WIDTH_PROPERTY_NAME], CultureInfo.InvariantCulture );
			transformData.Height = Convert.ToSingle ( value[_HEIGHT_PROPERTY_NAME], CultureInfo.InvariantCulture );
			return transformData;
		}

		[NotNull]
		public override string ToString ()
		{
			// Uses the current culture and omits anchors, pivot and rotation; FromObject does not
			// read this format.
			return $"x:{this.RectPosition.x}, y:{this.RectPosition.y}, w:{this.Width}, h:{this.Height}";
		}
	}
}
