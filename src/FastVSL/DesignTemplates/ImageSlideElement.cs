/*
 * Slide element for an image with a size and a tint color, defaulting to 300 by 300, white, with
 * no rotation. It adds SizeX, SizeY and an "r,g,b,a" color string to the base element's keys. It
 * reads them back only where they are present, so data without them keeps the defaults.
 */
using System;
using System.Collections;
using FastVSL.SlideElements;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	[Serializable]
	public class ImageSlideElement : SlideElement
	{
		private const string _IMAGE_SIZE_X_PROPERTY_NAME = "SizeX";
		private const string _IMAGE_SIZE_Y_PROPERTY_NAME = "SizeY";
		private const string _COLOR_PROPERTY_NAME = "Color";
		
		private const float _DEFAULT_SIZE_X = 300f;
		private const float _DEFAULT_SIZE_Y = 300f;

		public ImageSlideElement()
		{
			Color = UnityEngine.Color.white;
			Size = new Vector2(_DEFAULT_SIZE_X, _DEFAULT_SIZE_Y);
			Angle = 0f;
		}

		public Vector2 Size { get; set; }

		public Color32 Color { get; set; }

		public override SlideElementType Type
		{
			get
			{
				return SlideElementType.Image;
			}
		}

		[Obsolete()]
		public override void ToObject(ref Hashtable value)
		{
			base.ToObject(ref value);

			value.Add(_IMAGE_SIZE_X_PROPERTY_NAME, Size.x);
			value.Add(_IMAGE_SIZE_Y_PROPERTY_NAME, Size.y);
			value.Add(_COLOR_PROPERTY_NAME, $"{Color.r},{Color.g},{Color.b},{Color.a}");
		}

		[Obsolete()]
		public override void FromObject(Hashtable value)
		{
			if (value == null)
			{
				return;
			}

			// Size changes only when both axes are present; a single axis is ignored.
			if (value.Contains(_IMAGE_SIZE_X_PROPERTY_NAME) && value.Contains(_IMAGE_SIZE_Y_PROPERTY_NAME))
			{
				var x = Convert.ToDouble(value[_IMAGE_SIZE_X_PROPERTY_NAME].ToString());
				var y = Convert.ToDouble(value[_IMAGE_SIZE_Y_PROPERTY_NAME].ToString());
				Size = new Vector2((float) x, (float) y);
			}

			// A missing or non-string color leaves the current color in place.
			var color = value[_COLOR_PROPERTY_NAME] as string;
			if (color != null)
			{
				var colorRgba = color.Split(',');
				
				Color = new Color32(
					Convert.ToByte(colorRgba[0]),
					Convert.ToByte(colorRgba[1]),
					Convert.ToByte(colorRgba[2]),
					Convert.ToByte(colorRgba[3]));
			}

			// Base keys are read after this element's own keys.
			base.FromObject(value);
		}
	}
}
