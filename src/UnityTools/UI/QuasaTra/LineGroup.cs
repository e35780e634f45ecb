/*
 * Lays out one line of rich text inside a HorizontalLayoutGroup by consuming a string passed by
 * ref. WriteText destroys the old elements, then ComposeElements takes the next piece of the
 * string. That piece is either an inline-image token at the very start, a markup tag at the very
 * start, or plain text up to the next such token. ComposeElements creates a Text or Image child
 * for it and recurses on the remainder. Text that does not fit the remaining width is left in the
 * string for the caller's next line group. Open markup state lives in RunUtil.CurrentMarkups and
 * therefore carries across calls. Fit checks depend on _currentContentSize.x growing as each
 * element is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityTools.UI.QuasaTra
{
    [Serializable]
    public class LineGroup
    {
        /// <summary>
        /// Bit flags, so values can be combined with |=.
        /// </summary>
        public enum ExecutionInfo
        {
            ExpectedEmptyLineGroup = 1 << 0,
        }

        /// <summary>
        /// Static and shared by every LineGroup; reset by each ClearElements, so it describes only
        /// the most recent WriteText.
        /// </summary>
        public static ExecutionInfo WriteTextExecutionInfo;

        [SerializeField]
        public HorizontalLayoutGroup HorizontalLayoutGroup;

        [SerializeField]
        public List<MaskableGraphic> Elements;

        public Vector2 CurrentContentSize => _currentContentSize;
        /// <summary>
        /// Starts at (1, 1) rather than zero and is reset to that in WriteText, so line height is
        /// at least 1.
        /// </summary>
        private Vector2 _currentContentSize = Vector2.one;

        public GameObject GameObject
        {
            get
            {
                if (HorizontalLayoutGroup != null)
                    return HorizontalLayoutGroup.gameObject;

                return null;
            }
        }

        enum ContentType
        {
            StandardText,
            Markup,
            Image
        }

        /// <summary>
        /// writableText is consumed in place: on return it holds only what did not fit on this
        /// line.
        /// </summary>
        public void WriteText(ref string writableText, QuasaTra quasaTra)
        {
            ClearElements();

            // Keeps the group's width but collapses its height to 1 before children are measured.
            RunUtil.SetSizeDelta(HorizontalLayoutGroup, new Vector2(RunUtil.GetRealSize(HorizontalLayoutGroup).x, 1));
            _currentContentSize = Vector2.one;

            ComposeElements(ref writableText, ref Elements, quasaTra);
        }

        private void ClearElements()
        {
            WriteTextExecutionInfo = 0;

            if (Elements != null)
            {
                // Iterates a copy of the list; entries that are already destroyed compare equal to
                // null and are skipped.
                foreach (var element in Elements.ToArray())
                {
                    if (element != null)
                        RunUtil.SmartDestroy(element.gameObject);
                }

                Elements.Clear();

                return;
            }

            // Covers a group whose Elements list was never assigned.
            Elements = new List<MaskableGraphic>();
        }

        private void ComposeElements(ref string leftoverText, ref List<MaskableGraphic> elements, QuasaTra quasaTra)
        {
            if (string.IsNullOrEmpty(leftoverText))
            {
                //Text is empty, nothing to compose now
                return;
            }

            // The usable area is the QuasaTra's real size minus padding on each side.
            var maxSize = RunUtil.GetRealSize(quasaTra);
            var padding = quasaTra.Padding;
            maxSize.x -= padding.left + padding.right;
            maxSize.y -= padding.top + padding.bottom;

            var properties = quasaTra.PropertiesDef;
            var type = ContentType.StandardText;
            var nearestMentionIndex = -1;

            //Inline images first
            InlineImage firstMentionedInlineImage = null;
            if (properties != null && properties.InlineImagesDef != null)
            {
                foreach (var inlineImage in properties.InlineImagesDef.InlineImages)
                {
                    if (string.IsNullOrEmpty(inlineImage.Name))
                        continue;

                    var image_mention = leftoverText.IndexOf(inlineImage.Name, StringComparison.Ordinal);
                    // The second clause fires whenever nothing is chosen yet, even if this name is
                    // absent (-1). The list order matters: an absent first image sets -1, and a
                    // later image found at index 0 then replaces it. If B is found at 5 and C at
                    // 0, C wins because 5 > 0.
                    if ((image_mention != -1 && nearestMentionIndex > image_mention) || nearestMentionIndex == -1)
                    {
                        //We found the nearest mention
                        firstMentionedInlineImage = inlineImage;
                        type = ContentType.Image;
                        nearestMentionIndex = image_mention;
                    }
                }
            }

            //An inline image is only composed when the text starts with it
            if (nearestMentionIndex != 0)
                type = ContentType.StandardText;

            //Then text markup - might still override the above and have a string begin before we found a match
            //e. g. ....>><<b>>
            var markupRemoveCount = 0;
            foreach (var markup in RunUtil.TextMarkups)
            {
                // Both tokens are searched case-insensitively across the whole remaining text, not
                // only at its start.
                var markupStart = leftoverText.IndexOf(markup.Start, StringComparison.OrdinalIgnoreCase);
                var markupEnd = leftoverText.IndexOf(markup.End, StringComparison.OrdinalIgnoreCase);

                if (markupStart > -1)
                {
                    // The comparison is strict, so an image token at index 0 wins over markup at
                    // index 0; a markup later in the text only moves the cut point for plain text.
                    if (nearestMentionIndex == -1 || nearestMentionIndex > markupStart)
                    {
                        nearestMentionIndex = markupStart;

                        if (nearestMentionIndex == 0)
                        {
                            var fullTag = markup.Start;
                            // The argument is appended so the tag and its argument are removed
                            // together and recorded as one CurrentMarkups entry.
                            var arg = RunUtil.ReadMarkupArgument(leftoverText, markup.Start);

                            fullTag += arg;
                            markupRemoveCount = fullTag.Length;
                            RunUtil.CurrentMarkups.Add(markup.Start + arg);

                            type = ContentType.Markup;
                        }
                    }
                }

                if (markupEnd > -1)
                {
                    // An end tag at 0 can also override a start tag at 0 from an earlier markup in
                    // the loop, since the check is against the current nearest index.
                    if (nearestMentionIndex == -1 || nearestMentionIndex > markupEnd)
                    {
                        nearestMentionIndex = markupEnd;

                        if (nearestMentionIndex == 0)
                        {
                            markupRemoveCount = markup.End.Length;

                            //Remove current markup that started with 'Start' - regardless of whether argument matches
                            RunUtil.CurrentMarkups.RemoveWhere(a => a.IndexOf(markup.Start) > -1);
                            type = ContentType.Markup;
                        }
                    }
                }
            }

            //Then we write text
            if (type == ContentType.StandardText)
            {

                //Create a new text component
                var newText = RunUtil.CreateNewText(properties, nearestMentionIndex == -1 ? leftoverText : leftoverText.Substring(0, nearestMentionIndex), HorizontalLayoutGroup.transform);
                // Applies every markup still open in RunUtil.CurrentMarkups to this run.
                RunUtil.ApplyMarkups(newText, quasaTra);


                //Write text in chunks to avoid overflowing content
                var hasNewline = false;
                // The chunk is the prefix that fits in the width left on this line, cut before any
                // newline.
                var chunk = ReadTextToFit(newText.text, newText, maxSize.x, out hasNewline);

                // Line height grows to the tallest element so far; the text width is capped at the
                // usable width.
                _currentContentSize.y = Mathf.Max(_currentContentSize.y, newText.preferredHeight);
                RunUtil.SetSizeDelta(newText, new Vector2(Mathf.Min(newText.preferredWidth, maxSize.x), _currentContentSize.y));

                // When the remaining text starts with a newline, the chunk comes back empty with
                // hasNewline set; the newline is dropped here and the flag is raised below, ending
                // the line.
                if (leftoverText.StartsWith("\n"))
                {
                    leftoverText = leftoverText.Remove(0, 1);
                }

                // An empty chunk also occurs when the first word only fits on a fresh line; then
                // leftoverText is unchanged and composition stops for this group.
                if (chunk == string.Empty)
                {
                    RunUtil.SmartDestroy(newText.gameObject);
                }
                else
                {
                    _currentContentSize.x += RunUtil.GetRealSize(newText).x;
                    elements.Add(newText);

                    // For "ab\ncd" the chunk is "ab" with hasNewline set, so three characters are
                    // removed and "cd" is left for the next line.
                    leftoverText = leftoverText.Remove(0, chunk.Length + (hasNewline ? 1 : 0));

                    // Without a newline it keeps filling this line; the recursion stops once a
                    // chunk comes back empty.
                    if (!hasNewline)
                        ComposeElements(ref leftoverText, ref elements, quasaTra);
                }

                if (hasNewline)
                {
                    WriteTextExecutionInfo |= ExecutionInfo.ExpectedEmptyLineGroup;
                }
            }
            else if (type == ContentType.Markup)
            {
                // A markup tag produces no element; only the tag text is removed.
                leftoverText = leftoverText.Remove(0, markupRemoveCount);

                ComposeElements(ref leftoverText, ref elements, quasaTra);
            }
            else if (type == ContentType.Image && firstMentionedInlineImage != null)
            {
                // The image matches the text line height; a height of 20 with AspectRatio 1.5
                // gives a width of 30.
                var height = RunUtil.RenderTextHeight(quasaTra);
                var width = height * firstMentionedInlineImage.AspectRatio;

                var available_width = maxSize.x - CurrentContentSize.x;

                // An image that does not fit is left at the start of leftoverText, with no
                // recursion, so the next line starts with it.
                if (width <= available_width)
                {
                    //Create new image
                    var newImage = RunUtil.CreateNewImage(firstMentionedInlineImage.Sprite, HorizontalLayoutGroup.transform, properties.RaycastTarget);

                    RunUtil.SetSizeDelta(newImage, new Vector2(width, height));
                    newImage.material = properties.ImageMaterial;

                    _currentContentSize.x += RunUtil.GetRealSize(newImage).x;
                    _currentContentSize.y = Mathf.Max(CurrentContentSize.y, height);

                    elements.Add(newImage);

                    var removeLength = firstMentionedInlineImage.Name.Length;
                    // Strips exactly the token name; the image itself stands in for it.
                    leftoverText = leftoverText.Substring(removeLength, leftoverText.Length - removeLength);

                    ComposeElements(ref leftoverText, ref elements, quasaTra);
                }
            }

            // The group spans the full usable width and is as tall as its tallest element.
            RunUtil.SetSizeDelta(HorizontalLayoutGroup, new Vector2(maxSize.x, CurrentContentSize.y));
        }

        //Returns the part of the text that fits in the remaining width of the line, stopping at a line break
        private string ReadTextToFit(string text, Text textComponent, float maxWidth, out bool newLine)
        {
            newLine = false;

            var tokens = new List<string>();
            var remaining = text;
            // Splits the text into words, with each space and newline as its own one-character
            // token: "a b\nc" becomes "a", " ", "b", "\n", "c". Each pass removes at least one
            // character.
            for(var i = 0; i < text.Length && remaining.Length > 0; i++)
            {
                var nextWord = remaining.IndexOfAny(new char[] { ' ', '\n' });
                var extract = string.Empty;

                if (nextWord > 0)
                {
                    extract = remaining.Substring(0, nextWord);
                    tokens.Add(extract);
                }
                else if (nextWord == 0)
                {
                    extract = remaining.Substring(0, 1);
                    tokens.Add(extract);
                }
                else if (remaining.Length > 0)
                {
                    extract = remaining;
                    tokens.Add(extract);
                }
                remaining = remaining.Remove(0, extract.Length);
            }

            textComponent.text = string.Empty;
            string resultText = string.Empty;

            foreach (var word in tokens)
            {
                if (word != "\n")
                {
                    textComponent.text += word;
                    // Appends one token at a time and re-measures, so the result ends on a token
                    // boundary where possible.
                    textComponent.CalculateLayoutInputHorizontal();

                    // Subtracts the width already used by earlier elements on this line.
                    var availableSpace = maxWidth - CurrentContentSize.x;

                    if (textComponent.preferredWidth <= availableSpace)
                    {
                        resultText = textComponent.text;
                    }
                    else
                    {
                        //Try to move it to next line
                        if (TestFitOnNewLine(textComponent, word, maxWidth))
                        {
                            textComponent.text = resultText;
                            break;
                        }
                        else
                        {
                            // A word wider than a full line is split character by character to
                            // fill the remaining space.
                            textComponent.text = resultText;
                            foreach (var c in word)
                            {
                                textComponent.text += c;
                                textComponent.CalculateLayoutInputHorizontal();
                                if (textComponent.preferredWidth <= availableSpace)
                                {
                                    resultText = textComponent.text;
                                }
                                else
                                {
                                    textComponent.text = resultText;
                                    break;
                                }
                            }
                            // After splitting, it stops; the rest of the word goes to later lines.
                            break;
                        }
                    }
                }
                else
                {
                    // The newline is not included in the result; ComposeElements removes it from
                    // the leftover text.
                    newLine = true;
                    break;
                }
            }

            return resultText;
        }

        /// <summary>
        /// Measures the text alone against a full line width, then restores the component's
        /// previous text.
        /// </summary>
        private bool TestFitOnNewLine(Text textComponent, string text, float newLineWidth)
        {
            bool fit = false;
            var original = textComponent.text;

            textComponent.text = text;
            textComponent.CalculateLayoutInputHorizontal();
            if (textComponent.preferredWidth <= newLineWidth)
            {
                fit = true;
            }

            textComponent.text = original;

            return fit;
        }
    }
}
