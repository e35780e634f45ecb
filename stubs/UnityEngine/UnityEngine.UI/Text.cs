// Stand-in of the Unity engine's UI Text: keeps its string and font settings. Nothing is drawn; its size and
// character positions come from a fixed advance of half the font size a character and one line height a line.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        private TextGenerator _generator;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public float lineSpacing { get; set; } = 1f;

        public bool supportRichText { get; set; } = true;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in _text.Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * CharacterAdvance;
            }
        }

        public virtual float preferredHeight => _text.Split('\n').Length * LineHeight;

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (_generator == null)
                {
                    _generator = new TextGenerator();
                }
                _generator.Populate(_text, CharacterAdvance, LineHeight);
                return _generator;
            }
        }

        private float CharacterAdvance => fontSize * 0.5f;

        private float LineHeight => fontSize * lineSpacing;

        public void SetText(string value)
        {
            text = value;
        }

        // The sizes are measured from the text whenever they are read.
        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }
}
