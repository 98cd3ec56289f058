using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using FastVSL.SlideElements;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	/// <summary>
	/// One slide of a kinetic template: a background colour and the elements placed on it, in a
	/// 1280x720 space centred on the slide.
	/// </summary>
	[Serializable]
	public class Slide
	{
		public Color BackgroundColor { get; set; } = Color.white;

		public List<SlideElement> Elements { get; set; } = new List<SlideElement>();
	}

	[Serializable]
	[XmlInclude(typeof(TextSlideElement))]
	[XmlInclude(typeof(ImageSlideElement))]
	public abstract class SlideElement
	{
		private const string _POSITION_X_PROPERTY_NAME = "PositionX";
		private const string _POSITION_Y_PROPERTY_NAME = "PositionY";
		private const string _ANGLE_PROPERTY_NAME = "Angle";

		public abstract SlideElementType Type { get; }

		public Vector2 Position { get; set; }

		public float Angle { get; set; }

		[Obsolete()]
		public virtual void ToObject(ref Hashtable value)
		{
			value.Add(_POSITION_X_PROPERTY_NAME, Position.x);
			value.Add(_POSITION_Y_PROPERTY_NAME, Position.y);
			value.Add(_ANGLE_PROPERTY_NAME, Angle);
		}

		[Obsolete()]
		public virtual void FromObject(Hashtable value)
		{
			if (value.Contains(_POSITION_X_PROPERTY_NAME) && value.Contains(_POSITION_Y_PROPERTY_NAME))
				Position = new Vector2(Convert.ToSingle(value[_POSITION_X_PROPERTY_NAME].ToString()),
					Convert.ToSingle(value[_POSITION_Y_PROPERTY_NAME].ToString()));
			if (value.Contains(_ANGLE_PROPERTY_NAME))
				Angle = Convert.ToSingle(value[_ANGLE_PROPERTY_NAME].ToString());
		}
	}

	/// <summary>
	/// A text row of a kinetic template; its placeholder text also sets how many characters the
	/// row takes.
	/// </summary>
	[Serializable]
	public class TextSlideElement : SlideElement
	{
		public override SlideElementType Type
		{
			get
			{
				return SlideElementType.Text;
			}
		}

		public string Text { get; set; } = string.Empty;

		public string FontName { get; set; }

		public int FontSize { get; set; }

		public Color TextColor { get; set; } = Color.white;

		public string TextFxAnimationJson { get; set; }
	}
}
