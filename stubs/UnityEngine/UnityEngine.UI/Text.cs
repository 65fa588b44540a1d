// Stand-in for Unity's UnityEngine.UI.Text: holds its string and font settings; nothing is drawn, no glyph metrics.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_Text = string.Empty;
		public virtual string text { get => m_Text; set { value = value ?? string.Empty; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
		public int fontSize { get; set; } = 14;
		public bool supportRichText { get; set; } = true;

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0;
		/// <summary>
		/// Always 0 here; Unity measures the text.
		/// </summary>
		public virtual float preferredWidth => 0;
		public virtual float flexibleWidth => -1;
		public virtual float minHeight => 0;
		public virtual float preferredHeight => 0;
		public virtual float flexibleHeight => -1;
		public virtual int layoutPriority => 0;
	}
}
