// Stand-in for Unity's UnityEngine.UI.Image and RawImage: hold sprite/texture and fill amount; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1f;
		private Sprite m_OverrideSprite;

		public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
		public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0;
		/// <summary>
		/// Uses the sprite's pixel size; Unity divides it by pixelsPerUnit.
		/// </summary>
		public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.size.x : 0;
		public virtual float flexibleWidth => -1;
		public virtual float minHeight => 0;
		public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.size.y : 0;
		public virtual float flexibleHeight => -1;
		public virtual int layoutPriority => 0;
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
	}
}
