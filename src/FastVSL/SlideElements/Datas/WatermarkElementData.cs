/*
 * Image element data with an opacity, default 0.25. ToJson adds it under "Opacity", and FromObject
 * reads it before the texture keys.
 */
using System;
using System.Collections;
using JetBrains.Annotations;

namespace FastVSL.SlideElements.Datas
{
    public class WatermarkElementData : ImageElementData
    {
        private const string _WATERMARK_OPACITY_PROPERTY_NAME = "Opacity";

        public WatermarkElementData(int width, int height, [NotNull] string textureId) : base(width, height, textureId)
        {
            Opacity = 0.25f;
        }

        public WatermarkElementData()
        {
            Opacity = 0.25f;
        }

        public WatermarkElementData(WatermarkElementData source) : base(source)
        {
            Opacity = source.Opacity;
        }

        public float Opacity { get; set; }

        public override SlideElementType Type
        {
            get
            {
                return SlideElementType.Watermark;
            }
        }

        public override Hashtable ToJson()
        {
            var result = base.ToJson();
            result.Add(_WATERMARK_OPACITY_PROPERTY_NAME, Opacity);

            return result;
        }

        public override void FromObject(Hashtable value)
        {
            if (value == null)
            {
                return;
            }

            // Going through ToString accepts both a stored number and a numeric string, parsed
            // with the current culture. A missing key throws at ToString before any texture key is
            // read.
            Opacity = Convert.ToSingle(value[_WATERMARK_OPACITY_PROPERTY_NAME].ToString());

            base.FromObject(value);
        }
    }
}
