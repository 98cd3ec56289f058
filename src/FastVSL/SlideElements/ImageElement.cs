/*
 * Controller for an image on a slide, backed by a RawImage on the same object. Its Data accepts
 * only ImageElementData or subclasses such as watermark data. Setting it loads the texture by
 * identifier from the current presentation's container and raises OnHaveChages. Reading it first
 * creates empty image data if none is set.
 */
using System;
using FastVSL.Core.Data;
using FastVSL.Presentations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FastVSL.SlideElements
{
    [RequireComponent(typeof(RawImage))]
    public class ImageElement : BaseSlideElementController
    {
        private FastVSL.SlideElements.Datas.ImageElementData _elementData;
        [UsedImplicitly]
        internal UnityEngine.Events.UnityAction OnRemove;

        protected RawImage TheImage;

        [NotNull]
        public override BaseSlideElement Data
        {
            get
            {
                return _elementData ?? (_elementData = new FastVSL.SlideElements.Datas.ImageElementData());
            }
            set
            {
                // Other element data is rejected before any state changes.
                if ((value is FastVSL.SlideElements.Datas.ImageElementData) == false)
                {
                    throw new ArgumentException("The specified object has an invalid type. " +
                                                "Please specify an object derived from 'ImageElementData'.", "value");
                }
                _elementData = (FastVSL.SlideElements.Datas.ImageElementData)value;
                // A null identifier keeps the current texture; an empty one, as FromObject gives
                // for a missing key, still goes to the container lookup.
                if (_elementData.TextureIdentifier != null)
                {
                    // TheImage is assigned in Awake, so setting Data with an identifier before
                    // Awake reaches a null RawImage.
                    TheImage.texture = Presentation.Current.Container.Get<Texture2D>(_elementData.TextureIdentifier);
                }
                OnHaveChages();
            }
        }

        internal Texture2D Image
        {
            get
            {
                return TheImage.texture as Texture2D;
            }
        }

        private void Awake()
        {
            // The base OnAwake runs before the RawImage lookup.
            OnAwake();

            TheImage = GetComponent<RawImage>();
        }
    }
}
