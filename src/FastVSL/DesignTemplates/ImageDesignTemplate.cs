/*
 * Template that carries a texture and an ImageTransform. ToObject adds a nested table holding the
 * texture as base64 PNG plus its width and height, then lets Size write its own entries into the
 * outer table. FromObject rebuilds the texture from the nested data and reads Size from the outer
 * table, only when the image key is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FastVSL.Templates;
using UnityEngine;

namespace FastVSL.DesignTemplates
{
	[Obsolete()]
	public class ImageDesignTemplate : DesignTemplate
	{
		private const string _IMAGE_ROOT_PROPERTY_NAME = "Image";
		private const string _IMAGE_RAW_PROPERTY_NAME = "Raw";
		private const string _IMAGE_WIDTH_PROPERTY_NAME = "Width";
		private const string _IMAGE_HEIGHT_PROPERTY_NAME = "Height";
		private const string _NAME = "Custom Theme";

		public ImageDesignTemplate() : base(_NAME)
		{
		}

		public override PatternType Type
		{
			get
			{
				return PatternType.Image;
			}
		}

		public Texture2D Image { get; private set; }

		public ImageTransform Size { get; private set; }

		[Obsolete()]
		public override void ToObject(ref Hashtable value)
		{
			base.ToObject(ref value);

			// With no image, only the base keys are written, and Size writes nothing.
			if (Image == null)
			{
				return;
			}

			var imageJson = new Hashtable();

			var png = Image.EncodeToPNG();
			var raw = Convert.ToBase64String(png);
			imageJson.Add(_IMAGE_RAW_PROPERTY_NAME, raw);
			imageJson.Add(_IMAGE_WIDTH_PROPERTY_NAME, Image.width);
			imageJson.Add(_IMAGE_HEIGHT_PROPERTY_NAME, Image.height);

			value.Add(_IMAGE_ROOT_PROPERTY_NAME, imageJson);

			// Size must be set whenever Image is; otherwise this call fails on null.
			Size.toObject(ref value);
		}

		[Obsolete()]
		public override void FromObject(Hashtable value)
		{
			if (value == null)
			{
				return;
			}

			if (value[_IMAGE_ROOT_PROPERTY_NAME] != null)
			{
				// Expects the nested image as a Dictionary<string, object>, the shape the JSON
				// parser produces.
				var image = value[_IMAGE_ROOT_PROPERTY_NAME] as Dictionary<string, object>;

				var raw = image[_IMAGE_RAW_PROPERTY_NAME].ToString();
				var rawAsBytes = Convert.FromBase64String(raw);
				// Width and height only size the initial texture; LoadImage replaces its size and
				// pixels with those decoded from the PNG.
				Image = new Texture2D(Convert.ToInt32(image[_IMAGE_WIDTH_PROPERTY_NAME].ToString()),
					Convert.ToInt32(image[_IMAGE_HEIGHT_PROPERTY_NAME].ToString()));
				Image.LoadImage(rawAsBytes);
				Image.Apply();

				var size = new ImageTransform();
				// ImageTransform reads from the outer table, the same table ToObject passes to it.
				size.fromObject(value);
				Size = size;
			}

			base.FromObject(value);
		}
	}
}
