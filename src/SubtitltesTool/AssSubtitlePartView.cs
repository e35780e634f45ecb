/*
 * Draws one ASS event as a UI text element and replays its override tags frame by frame. Init must
 * run first: it keeps the parser and event, fetches the TextComponentWrapper on the same object
 * and applies the event's style to the transform and text. Each frame the player calls Execute
 * once per tag, passing the seconds since the event began. A tag either appends rich-text markup
 * to the shared StringBuilder and pushes its closer onto the shared stack, or changes the
 * RectTransform or text component directly. SetText then shows the built string and refits the
 * height.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SubtitltesTool
{
    public class AssSubtitlePartView : MonoBehaviour
    {
        //animation only in view
        private AssParser parser;
        /// <summary>
        /// The event whose Style and Text columns drive every lookup in this view.
        /// </summary>
        private AssSubtitlePart part;
        private RectTransform rectTransform;
        private TextComponentWrapper textComponent;
        // End of the karaoke syllables read so far in this walk of the tags, in seconds.
        private float karaokeTime;

        /// <summary>
        /// Indexed by an alignment's vertical band (0 bottom, 1 middle, 2 top): pivots (0.5, 0),
        /// (0.5, 0.5) and (0.5, 1), all centred horizontally.
        /// </summary>
        Vector2[] pivots = new Vector2[3] { (Vector2.right / 2f), (Vector2.one / 2f), (Vector2.up + Vector2.right / 2f)};
        /// <summary>
        /// Splitting on these turns "fad(200,300)" into ["fad", "200", "300"] and strips the
        /// ampersands around colour values.
        /// </summary>
        char[] commandSeparators = new char[] { '(', ',', ')', '&' };

        public void Init(AssParser parser, AssSubtitlePart part, FontsContainer fonts)
        {
            this.parser = parser;
            this.part = part;
            // The object must carry a RectTransform; otherwise the cast yields null.
            rectTransform = transform as RectTransform;
            textComponent = GetComponent<TextComponentWrapper>();
            textComponent.Init();
            SetTextStyle(fonts);
        }

        internal void SetTextStyle(FontsContainer fonts)
        {
            AssStylesInfo styles = parser.AssStyles;

            // Every style lookup below uses this Style value; ScaleX and ScaleY are percentages,
            // so 100 gives scale 1 and 150 gives 1.5, and a style without them gets 0.
            string styleName = part.GetParamByName("Style");

            //scale
            transform.localScale = new Vector3(styles.GetIntParam(styleName, "ScaleX") / 100f, styles.GetIntParam(styleName, "ScaleY") / 100f, 1);
            int borderStyle = styles.GetIntParam(styleName, "BorderStyle");

            SetFontSize(styles.GetIntParam(styleName, "Fontsize"));

            Color primaryColor = styles.GetColourParam(styleName, "PrimaryColour");
            // The base colour is drawn opaque whatever alpha the style colour holds; fade and
            // alpha tags can lower it later.
            primaryColor.a = 1;
            textComponent.SetTextColor(primaryColor);

            float outlineWidth = styles.GetFloatParam(styleName, "Outline");
            Color outlineColor = styles.GetColourParam(styleName, "OutlineColour");
            outlineColor.a = 1;
            SetOutlineColor(outlineColor);

            // With BorderStyle 1 the outline width comes from Outline; any other value gives no
            // outline, and SetOutlineColor paints the background instead.
            if (borderStyle == 1)
            {
                textComponent.SetOutlineBorder(Vector2.one * outlineWidth);
            }

            //rotation
            transform.rotation = Quaternion.Euler(0, 0, styles.GetFloatParam(styleName, "Angle"));

            // Bold and Italic use -1 for on; the sum maps onto Unity's FontStyle as 1 Bold, 2
            // Italic and 3 BoldAndItalic.
            int bold = styles.GetIntParam(styleName, "Bold") == -1 ? 1 : 0;
            int italic = styles.GetIntParam(styleName, "Italic") == -1 ? 2 : 0;
            textComponent.SetFontStyle((FontStyle)(bold + italic));

            // Without a FontsContainer the text component keeps its current font.
            if (fonts != null)
            {
                string fontName = styles.GetParamByName(styleName, "Fontname");
                textComponent.SetFont(fontName, fonts);
            }

            // ASS alignment runs from 1 to 9, which the subtraction turns into 0 to 8.
            SetTextAlignment(styles.GetIntParam(styleName, "Alignment") - 1);

            // Runs after the alignment because the margins read the pivot that SetTextAlignment
            // sets.
            SetTextMargins();

            SetShadowColor(styles.GetColourParam(styleName, "BackColour"));
        }

        internal void SetText(string text)
        {
            textComponent.SetText(text);
            // Each walk of the tags ends here, so the next walk sums the karaoke times from the
            // line's start again.
            karaokeTime = 0;
            UpdateElementHeight();
        }

        private void SetFontSize(int fontSize)
        {
            textComponent.SetFontSize(fontSize);
        }

        private void SetOutlineColor(Color outlineColour)
        {
            AssStylesInfo styles = parser.AssStyles;
            string styleName = part.GetParamByName("Style");
            // Repeats the BorderStyle test from SetTextStyle, so 3c tags also go to the outline or
            // to the background box.
            int borderStyle = styles.GetIntParam(styleName, "BorderStyle");

            if (borderStyle == 1)
                textComponent.SetOutlineColor(outlineColour);
            else
                textComponent.SetBackgroundColor(outlineColour);
        }

        private void SetShadowColor(Color backColor)
        {
            textComponent.SetShadowColor(backColor);
        }

        private void SetTextAlignment(int alignment)
        {
            AssStylesInfo styles = parser.AssStyles;
            string styleName = part.GetParamByName("Style");

            // ASS alignment 8 (top centre) arrives as 7: pivot index 2, col 2, row 1, and
            // TextAnchor 3 * (2 - 2) + 1 = 1, UpperCenter. Values above 8 index past pivots and
            // throw.
            rectTransform.pivot = pivots[alignment / 3];

            int col = alignment / 3;
            // col picks the vertical band and row the left, centre or right position; 2 - col
            // flips ASS's bottom-first order into TextAnchor's top-first order.
            int row = alignment % 3;
            // Anchors stretch over the whole parent, so SetTextMargins sizes the width against it.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            textComponent.SetAlignment((TextAnchor)(3 * (2 - col) + row));
        }

        private void UpdateElementHeight()
        {
            // Forces a layout pass so the height read next matches the text just set, not the
            // previous frame's text.
            Canvas.ForceUpdateCanvases();
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textComponent.GetTotalTextHeight());
        }

        private void SetTextMargins()
        {
            AssStylesInfo styles = parser.AssStyles;
            string styleName = part.GetParamByName("Style");
            int marginL = styles.GetIntParam(styleName, "MarginL");
            int marginR = styles.GetIntParam(styleName, "MarginR");
            int marginV = styles.GetIntParam(styleName, "MarginV");

            // A top pivot moves the element down by MarginV; a middle or bottom pivot moves it up.
            int direction = rectTransform.pivot.y == 1 ? -1 : 1;

            // Width is the script's horizontal resolution less both side margins: PlayResX 1920,
            // MarginL 10 and MarginR 30 give 1880.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parser.GetResolution().x - marginL - marginR);

            // The x offset centres the narrower element between the margins; with the numbers
            // above it is (10 - 30) / 2 = -10.
            rectTransform.anchoredPosition = new Vector2((marginL - marginR) / 2f, marginV * direction);
        }

        /// <summary>
        /// existingTime is seconds since the event began. startOffset and endOffset stay -1 outside
        /// a \t tag; a \t passes its own times, so inner tags blend from the style value to the tag
        /// value.
        /// </summary>
        public void Execute(float existingTime, string current, ref StringBuilder result, ref Stack<string> tags, float startOffset = -1, float endOffset = -1)
        {
            if (string.IsNullOrEmpty(current))
            {
                return;
            }
            AssStylesInfo styles = parser.AssStyles;
            string styleName = part.GetParamByName("Style");

            //breaking single commands into proccessable ones
            var commands = current.Split(commandSeparators, System.StringSplitOptions.RemoveEmptyEntries);

            // The first piece is the tag name, compared in lower case; the remaining pieces are
            // its arguments.
            string command = commands[0].ToLower();

            switch (command)
            {
                //Fade
                case "fad":
                    // Fade times are milliseconds and become seconds.
                    float fadeIn = float.Parse(commands[1]) / 1000;
                    float fadeOut = float.Parse(commands[2]) / 1000;
                    float touration = part.EndTime - part.StartTime;

                    // For a 4 s event with fad(500,1000), alpha is 0.5 at 0.25 s, (4 - 3.5) / 1 =
                    // 0.5 at 3.5 s, and 1 in between; the fade-out test runs second, so it wins
                    // where both ranges overlap.
                    float alpha = 1f;

                    //animation of fadin or fadout is playing
                    if (existingTime < fadeIn)
                    {
                        alpha = existingTime / fadeIn;
                    }

                    if (existingTime > touration - fadeOut)
                    {
                        alpha = (touration - existingTime) / fadeOut;
                    }

                    var color = styles.GetColourParam(styleName, "PrimaryColour");
                    color.a = alpha;

                    // The fade is drawn as a primary-colour tag carrying the alpha, so it affects
                    // the text appended after this tag.
                    PutColorTag(color, ref result, ref tags);
                    return;

                //Movement
                case "move":
                    // Arguments are x1, y1, x2 and y2, with two optional times, making seven
                    // pieces in all with the name.
                    float x1Time = 0, y1Time = 0;
                    Vector2 initialPos = new Vector2(float.Parse(commands[1]), float.Parse(commands[2]));
                    Vector2 finalPos = new Vector2(float.Parse(commands[3]), float.Parse(commands[4]));
                    touration = part.EndTime - part.StartTime;
                    // The two optional move times are read but are not used by the progress
                    // below.
                    if (commands.Length == 7)
                    {
                        x1Time = float.Parse(commands[5]);
                        y1Time = float.Parse(commands[6]);
                    }
                    // Outside \t the movement spans the whole event: move(0,0,100,50) in a 2 s
                    // event gives progress 0.25 at 0.5 s and position (25, 12.5).
                    float progress = startOffset == -1 ? Mathf.Clamp01(existingTime / touration) : CalculateProgress(startOffset, endOffset, existingTime);
                    Vector2 thisFramePos = Vector2.Lerp(initialPos, finalPos, progress);
                    // Setting a position pins the element to the parent's lower-left corner, which
                    // also makes later \an tags return early.
                    SetCustomPosition(thisFramePos);
                    return;

                //Color and alpha
                case "c":
                case "1c":

                    // Inside \t the colour blends from the style's PrimaryColour to the tag
                    // colour; otherwise the tag colour is used as is.
                    color = ApproximateColor(styles.GetColourParam(styleName, "PrimaryColour"), commands[1], startOffset, endOffset, existingTime);
                    PutColorTag(color, ref result, ref tags);
                    return;

                case "3c":
                    color = ApproximateColor(styles.GetColourParam(styleName, "OutlineColour"), commands[1], startOffset, endOffset, existingTime);
                    // Outline and shadow colours go straight to the text component and stay until
                    // changed, since they are not part of the string rebuilt each frame.
                    SetOutlineColor(color);
                    return;

                case "4c":
                    color = ApproximateColor(styles.GetColourParam(styleName, "BackColour"), commands[1], startOffset, endOffset, existingTime);
                    SetShadowColor(color);
                    return;

                case "alpha":
                case "1a":

                    color = styles.GetColourParam(styleName, "PrimaryColour");
                    // The template keeps the style's RGB and takes only the alpha from the tag, so
                    // this tag changes transparency alone.
                    Color alphaTemplate = color;
                    alphaTemplate.a = ParserUtils.ParseColorLastChanel(commands[1]);
                    color = ApproximateColor(color, alphaTemplate, startOffset, endOffset, existingTime);
                    PutColorTag(color, ref result, ref tags);
                    return;

                case "pos":
                    SetCustomPosition(new Vector2(float.Parse(commands[1]), float.Parse(commands[2])));
                    // After \pos the text is centred within the element.
                    textComponent.SetAlignment(TextAnchor.MiddleCenter);
                    return;

                case "b1":
                    // Each opening tag pushes its closer, so the player can close any tag the line
                    // leaves open.
                    result.Append("<b>");
                    tags.Push("</b>");
                    return;
                case "b0":
                    result.Append("</b>");
                    // Only a matching open tag is popped.
                    if(tags.Count > 0 && tags.Peek() == "</b>")
                    {
                        tags.Pop();
                    }
                    return;

                case "i1":
                    result.Append("<i>");
                    tags.Push("</i>");
                    return;
                case "i0":
                    result.Append("</i>");
                    if (tags.Count > 0 && tags.Peek() == "</i>")
                    {
                        tags.Pop();
                    }
                    return;
                case "u1":
                    // Underline and strikeout markup is emitted only when IsTMPUsed returns true;
                    // otherwise these tags are ignored.
                    if (textComponent.IsTMPUsed())
                    {
                        result.Append("<u>");
                        tags.Push("</u>");
                    }
                    return;
                case "u0":
                    if (textComponent.IsTMPUsed())
                    {
                        result.Append("</u>");
                        if (tags.Count > 0 && tags.Peek() == "</u>")
                        {
                            tags.Pop();
                        }
                    }
                    return;
                case "s1":
                    if (textComponent.IsTMPUsed())
                    {
                        result.Append("<s>");
                        tags.Push("</s>");
                    }
                    return;
                case "s0":
                    if (textComponent.IsTMPUsed())
                    {
                        result.Append("</s>");
                        if (tags.Count > 0 && tags.Peek() == "</s>")
                        {
                            tags.Pop();
                        }
                    }
                    return;

                //Transition
                case "t":
                    // Without times, \t runs with offsets 0 and 0, which CalculateProgress spreads
                    // over the whole event; given times are milliseconds turned into seconds.
                    x1Time = 0; y1Time = 0;
                    if (commands.Length > 3)
                    {
                        x1Time = float.Parse(commands[1]) / 1000;
                        y1Time = float.Parse(commands[2]) / 1000;
                    }
                    // The last split piece holds the inner tags, and each one is run through
                    // Execute again with the \t offsets.
                    var innerCommands = ParserUtils.SplitAssCommandsWithBracers(ref commands[commands.Length - 1]);
                    for (int i = 0; i < innerCommands.Length; i++)
                    {
                        string innerCommand = innerCommands[i];
                        Execute(existingTime, innerCommand, ref result, ref tags, x1Time, y1Time);
                    }
                    return;
            }

            // A tag with no brackets or ampersands stays one piece, such as "fs24";
            // ReadUntilNumber gives the name to match, and each case parses what follows the name.
            if (commands.Length == 1)
            {
                string stringCommand = ParserUtils.ReadUntilNumber(ref commands[0]);
                switch (stringCommand)
                {
                    case "fs":
                        // Inside \t the size blends from the style's Fontsize; the int cast drops
                        // any fraction.
                        int fontSize = (int)ApproximateFloat(styles.GetFloatParam(styleName, "Fontsize"),
                            float.Parse(commands[0].Remove(0, 2)), startOffset, endOffset, existingTime);
                        PutFontTag(fontSize, ref result, ref tags);
                        return;
                    //Alignment
                    case "an":
                        // Anchors collapsed at zero mean \pos or \move has placed the element, and
                        // alignment tags then change nothing.
                        if (rectTransform.anchorMin == rectTransform.anchorMax && rectTransform.anchorMin == Vector2.zero)
                        {
                            return;
                        }
                        // Alignment comes before margins because the margins read the new pivot.
                        SetTextAlignment(int.Parse(commands[0].Remove(0, 2)) - 1);
                        SetTextMargins();
                        return;
                    case "frz":
                        // frz blends from the style's Angle, while frx and fry blend from 0; each
                        // one replaces only its own axis of the current rotation.
                        float angle = ApproximateFloat(styles.GetIntParam(styleName, "Angle"),
                            float.Parse(commands[0].Remove(0, 3)), startOffset, endOffset, existingTime);
                        Vector3 euler = rectTransform.rotation.eulerAngles;
                        rectTransform.rotation = Quaternion.Euler(euler.x, euler.y, angle);
                        return;
                    case "frx":
                        float xAxis = ApproximateFloat(0, float.Parse(commands[0].Remove(0, 3)), startOffset, endOffset, existingTime);
                        euler = rectTransform.rotation.eulerAngles;
                        rectTransform.rotation = Quaternion.Euler(xAxis, euler.y, euler.z);
                        return;
                    case "fry":
                        float yAxis = ApproximateFloat(0, float.Parse(commands[0].Remove(0, 3)), startOffset, endOffset, existingTime);
                        euler = rectTransform.rotation.eulerAngles;
                        rectTransform.rotation = Quaternion.Euler(euler.x, yAxis, euler.z);
                        return;
                    //Scaling
                    case "fscx":
                        // Scale values are percentages, so fscx120 gives 1.2.
                        float xScale = float.Parse(commands[0].Remove(0, 4)) / 100;
                        xScale = ApproximateFloat(styles.GetIntParam(styleName, "ScaleX") / 100f, xScale, startOffset, endOffset, existingTime);
                        Vector3 localScale = rectTransform.localScale;
                        rectTransform.localScale = new Vector3(xScale, localScale.y, localScale.z);
                        return;
                    case "fscy":
                        float yScale = float.Parse(commands[0].Remove(0, 4)) / 100;
                        yScale = ApproximateFloat(styles.GetIntParam(styleName, "ScaleY") / 100f, yScale, startOffset, endOffset, existingTime);
                        localScale = rectTransform.localScale;
                        rectTransform.localScale = new Vector3(localScale.x, yScale, localScale.z);
                        return;

                    //Animation
                    case "k":
                        // Karaoke values are centiseconds and follow one another, so \k50\k50
                        // highlights its syllables after 0.5 s and 1 s.
                        karaokeTime += float.Parse(commands[0].Remove(0, 1)) / 100;
                        // The text after this tag gets SecondaryColour once the running total has
                        // fallen behind the elapsed time.
                        if (karaokeTime < existingTime)
                        {
                            PutColorTag(styles.GetColourParam(styleName, "SecondaryColour"), ref result, ref tags);
                        }
                        return;
                }
            }
        }

        private Color ApproximateColor(Color c0, Color c1, float startOffset, float endOffset, float existingTime)
        {
            // Inside \t (startOffset not -1) returns the blend at the current progress; outside
            // it, the target colour itself.
            if (startOffset != -1)
            {
                float progress = CalculateProgress(startOffset, endOffset, existingTime);
                return Color.Lerp(c0, c1, progress);
            }
            return c1;
        }

        private float ApproximateFloat(float f0, float f1, float startOffset, float endOffset, float existingTime)
        {
            // Makes the same choice as ApproximateColor but tests endOffset; by default both
            // offsets are -1 together.
            if (endOffset != -1)
            {
                float progress = CalculateProgress(startOffset, endOffset, existingTime);
                return Mathf.Lerp(f0, f1, progress);
            }
            return f1;
        }
        private int ApproximateInt(int i0, int i1, float startOffset, float endOffset, float existingTime)
        {
            if (endOffset != -1)
            {
                float progress = CalculateProgress(startOffset, endOffset, existingTime);
                return (int)Mathf.Lerp(i0, i1, progress);
            }
            return i1;
        }

        private float CalculateProgress(float startOffset, float endOffset, float existingTime)
        {
            float touration = part.EndTime - part.StartTime;
            // Progress runs over the event length less both offsets: a 4 s event with offsets 0.2
            // and 1.0 spans 2.8 s, so at 1.6 s it is (1.6 - 0.2) / 2.8 = 0.5; values outside 0 to
            // 1 are clamped.
            return Mathf.Clamp01((existingTime - startOffset) / (touration - startOffset - endOffset));
        }

        private Color ApproximateColor(Color c0, string param, float startOffset, float endOffset, float existingTime)
        {
            Color c1 = ParserUtils.ParseColor(param);
            return ApproximateColor(c0, c1, startOffset, endOffset, existingTime);
        }

        private void PutColorTag(Color color, ref StringBuilder result, ref Stack<string> tags)
        {
            // Channels are scaled to 0 to 255 and truncated: (1, 0.5, 0, 1) becomes 255, 127, 0,
            // 255 and the tag "<color=#FF7F00FF>".
            int r = (int)(color.r * 255);
            int g = (int)(color.g * 255);
            int b = (int)(color.b * 255);
            int a = (int)(color.a * 255);

            result.Append("<color=#");
            result.Append(r.ToString("X2"));
            result.Append(g.ToString("X2"));
            result.Append(b.ToString("X2"));
            result.Append(a.ToString("X2"));
            result.Append('>');

            // Each colour tag pushes its own closer, so colour tags nest rather than replace one
            // another until the player unwinds the stack.
            tags.Push("</color>");
        }

        private void PutFontTag(int fontSize, ref StringBuilder result, ref Stack<string> tags)
        {
            result.Append("<size=");
            result.Append(fontSize.ToString());
            result.Append('>');

            tags.Push("</size>");
        }

        private void SetCustomPosition(Vector2 position)
        {
            // The rect is read before the anchors change, because collapsing them changes what the
            // size values mean; both sizes are then set again, so only the position moves.
            Rect rect = rectTransform.rect;
            rectTransform.anchorMax = rectTransform.anchorMin = Vector2.zero;
            // With both anchors at zero, the position is measured from the parent's lower-left
            // corner.
            rectTransform.anchoredPosition = position;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
        }
    }
}
