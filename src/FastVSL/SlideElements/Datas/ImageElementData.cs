/*
 * Data for an image element: texture width, height and identifier on top of the base id, order and
 * type. It serializes to a Hashtable and reads those three keys back in FromObject.
 */
using System;
using System.Collections;
using JetBrains.Annotations;

namespace FastVSL.SlideElements.Datas
{
    public class ImageElementData : BaseSlideElement
    {
        private const string _TEXTURE_WIDTH_PROPERTY_NAME = "TextureWidth";
        private const string _TEXTURE_HEIGHT_PROPERTY_NAME = "TextureHeight";
        public const string TEXTURE_IDENTIFIER_PROPERTY_NAME = "TextureIdentifier";

        /// <summary>
        /// Leaves width and height at 0 and the identifier null.
        /// </summary>
        public ImageElementData()
        {
            // empty
        }

        public ImageElementData(ImageElementData source) : base(source)
        {
            TextureWidth = source.TextureWidth;
            TextureHeight = source.TextureHeight;
            TextureIdentifier = source.TextureIdentifier;
        }

        public ImageElementData(int width, int height, [NotNull] string textureId)
        {
            TextureWidth = width;
            TextureHeight = height;
            TextureIdentifier = textureId;
        }

        public override Hashtable ToJson()
        {
            var result = base.ToJson();

            result.Add(_TEXTURE_WIDTH_PROPERTY_NAME, TextureWidth);
            result.Add(_TEXTURE_HEIGHT_PROPERTY_NAME, TextureHeight);
            result.Add(TEXTURE_IDENTIFIER_PROPERTY_NAME, TextureIdentifier);

            return result;
        }

        /// <summary>
        /// Reads only the texture keys, so id and order are not restored here. A null table changes
        /// nothing. A missing width or height becomes 0, and a missing identifier becomes an empty
        /// string.
        /// </summary>
        public virtual void FromObject(Hashtable value)
        {
            if (value == null)
            {
                return;
            }

            TextureWidth = Convert.ToInt32(value[_TEXTURE_WIDTH_PROPERTY_NAME]);
            TextureHeight = Convert.ToInt32(value[_TEXTURE_HEIGHT_PROPERTY_NAME]);
            TextureIdentifier = Convert.ToString(value[TEXTURE_IDENTIFIER_PROPERTY_NAME]);
        }

        public int TextureWidth { get; private set; }

        public int TextureHeight { get; private set; }

        public string TextureIdentifier { get; private set; }

        public override SlideElementType Type
        {
            get
            {
                return SlideElementType.Image;
            }
        }
    }
}
