/*
 * Template whose two colors are stored as comma-separated byte strings "r,g,b,a"; for example,
 * opaque red is "255,0,0,255". ToObject writes both colors after the base keys. FromObject parses
 * them back and then lets the base read the id and name.
 */
using System;
using System.Collections;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public class GradientDesignTemplate : DesignTemplate
	{
		private const string _START_COLOR_PROPERTY_NAME = "StartColor";
		private const string _FINISH_COLOR_PROPERTY_NAME = "FinishColor";
		private const string _NAME = "Gradient Color";

		public GradientDesignTemplate() : base(_NAME)
		{
		}

		public override PatternType Type
		{
			get
			{
				return PatternType.Gradient;
			}
		}

		public Color32 StartColor { get; private set; }

		public Color32 FinishColor { get; private set; }
		
		[Obsolete()]
		public override void ToObject(ref Hashtable value)
		{
			base.ToObject(ref value);

			value.Add(_START_COLOR_PROPERTY_NAME, $"{StartColor.r},{StartColor.g},{StartColor.b},{StartColor.a}");
			value.Add(_FINISH_COLOR_PROPERTY_NAME, $"{FinishColor.r},{FinishColor.g},{FinishColor.b},{FinishColor.a}");
		}

		[Obsolete()]
		public override void FromObject(Hashtable value)
		{
			if (value == null)
			{
				return;
			}

			var start = value[_START_COLOR_PROPERTY_NAME] as string;
			// Both color keys must be present with four parts. A missing key gives null and Split
			// throws; a part outside 0 to 255 makes Convert.ToByte throw OverflowException.
			var startRgba = start.Split(',');

			StartColor = new Color32(
				Convert.ToByte(startRgba[0]),
				Convert.ToByte(startRgba[1]),
				Convert.ToByte(startRgba[2]),
				Convert.ToByte(startRgba[3]));

			var finish = value[_FINISH_COLOR_PROPERTY_NAME] as string;
			var finishRgba = finish.Split(',');

			FinishColor = new Color32(
				Convert.ToByte(finishRgba[0]),
				Convert.ToByte(finishRgba[1]),
				Convert.ToByte(finishRgba[2]),
				Convert.ToByte(finishRgba[3]));

			// Base fields are read last, so a failure while parsing the colors leaves Id and Name
			// unchanged.
			base.FromObject(value);
		}
	}
}
