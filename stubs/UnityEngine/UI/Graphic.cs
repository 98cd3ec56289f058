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

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        protected void SetRectSize(float width, float height)
        {
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return;
            }
            Vector2 size = rt.sizeDelta;
            Rect rect = rt.rect;
            rt.sizeDelta = new Vector2(size.x + width - rect.width, size.y + height - rect.height);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField]
        private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField]
        private Sprite m_Sprite;

        private Sprite m_OverrideSprite;

        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                SetAllDirty();
            }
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

        public Type type { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public override Texture mainTexture
        {
            get { return overrideSprite == null ? null : overrideSprite.texture; }
        }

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

        public virtual float flexibleWidth
        {
            get { return -1f; }
        }

        public virtual float flexibleHeight
        {
            get { return -1f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        public override void SetNativeSize()
        {
            if (overrideSprite != null)
            {
                SetRectSize(overrideSprite.rect.width, overrideSprite.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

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

        public Rect uvRect
        {
            get { return m_UVRect; }
            set
            {
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get { return m_Texture; }
        }

        public override void SetNativeSize()
        {
            if (m_Texture != null)
            {
                SetRectSize(Mathf.RoundToInt(m_Texture.width * uvRect.width), Mathf.RoundToInt(m_Texture.height * uvRect.height));
            }
        }
    }
}
