// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic, Image and RawImage (uGUI; not rebuilt): drawable state only, nothing is
// drawn (the renderer is a stand-in).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = new Color(1f, 1f, 1f, 1f);

        [SerializeField]
        private bool m_RaycastTarget = true;

        private RectTransform m_RectTransform;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = GetComponent<RectTransform>();
                }
                return m_RectTransform;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// The three dirty methods are empty in this stub. In Unity they register the graphic with
        /// CanvasUpdateRegistry, so its layout, mesh or material is rebuilt before the canvas is
        /// drawn.
        /// </summary>
        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField]
        private Sprite m_Sprite;

        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite == null ? sprite : m_OverrideSprite; }
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// Here the sprite rect's size is returned as it is. For a simple image, Unity divides it
        /// by the image's pixelsPerUnit.
        /// </summary>
        public virtual float preferredWidth
        {
            get { return overrideSprite == null ? 0f : overrideSprite.rect.width; }
        }

        public virtual float preferredHeight
        {
            get { return overrideSprite == null ? 0f : overrideSprite.rect.height; }
        }

        public virtual float minWidth
        {
            get { return 0f; }
        }

        public virtual float minHeight
        {
            get { return 0f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }
    }
}
