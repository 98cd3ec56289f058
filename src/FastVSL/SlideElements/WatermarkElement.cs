/*
 * Image element whose data is a WatermarkElementData and whose opacity is the image's alpha. The
 * setter validates the data and applies its opacity; the getter creates data from the current
 * alpha when there is none.
 */
#region Usings

using System;
using FastVSL.SlideElements.Datas;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

namespace FastVSL.SlideElements
{
	public sealed class WatermarkElement : ImageElement
	{
		public override BaseSlideElement Data
		{
			set
			{
				if (!(value is WatermarkElementData))
					throw new ArgumentException("The specified object has an invalid type. Please specify an object derived from 'WatermarkData'.", "value");

				base.Data = value;

				ApplyOpacityColor(((WatermarkElementData)value).Opacity);
			}

			get
			{
				var data = base.Data;
				if (data != null)
					return data;

				var watermarkData = new WatermarkElementData();
				watermarkData.Opacity = TheImage.color.a;
				base.Data = watermarkData;

				return watermarkData;
			}
		}

		public void ApplyOpacityColor(float opacity)
		{
			// Keeps the colour channels and replaces alpha. It doesn't write Data.Opacity, and it
			// does nothing when there is no image.
			if(TheImage != null)
            TheImage.color = new Color(TheImage.color.r, TheImage.color.g, TheImage.color.b, opacity);
		}
	}
}
