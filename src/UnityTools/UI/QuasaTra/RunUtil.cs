/*
 * Shared helpers for building QuasaTra UI: factories that create named RectTransform objects
 * carrying Text, Image, Button, nested QuasaTra or line-group layout components, plus the markup
 * model. TextMarkups lists the recognised start and end tags. The static CurrentMarkups set holds
 * the tags open at the moment and is applied to each Text through ApplyMarkups. Tag arguments are
 * cut out by ReadMarkupArgument and TrimArgument and turned into font style, color, size, or
 * clickable buttons that open a URL or invoke a named QuasaTraEvent. Size helpers read and write
 * RectTransform dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SETUtil.Common.Extend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityTools.UI.QuasaTra {
	public static class RunUtil {
		/// <summary>
		/// Uses Unity's overloaded equality, so objects that were already destroyed are skipped as
		/// well.
		/// </summary>
		public static void SmartDestroy(UnityEngine.Object obj) {
			if(obj == null) {
				return;
			}
			SETUtil.SceneUtil.SmartDestroy(obj);
		}

		/// <summary>
		/// The RectTransform is added first so later UI components lay out in rect space; SetParent
		/// with worldPositionStays false keeps local values rather than world position.
		/// </summary>
		public static GameObject CreateNewEmptyElement(string name = "New UI Element", Transform parent = null) {
			GameObject newUIElement = new GameObject(name);
			newUIElement.AddComponent<RectTransform>();
			if(parent != null) {
				newUIElement.transform.SetParent(parent, false);
			}
			return newUIElement;
		}

		/// <summary>
		/// Rich text is off because this code interprets the tags itself. Both overflows are
		/// unbounded, so the preferred size covers the full content. Properties go in with
		/// basicText false, which centers the word.
		/// </summary>
		public static Text CreateNewText(SnapTextPropertiesDef textProperties, string content = "", Transform parent = null) {
			GameObject newUIElement = CreateNewEmptyElement("Word", parent);
			newUIElement.hideFlags = HideFlags.NotEditable;

			Text newText = newUIElement.AddComponent<Text>();
			newText.text = content;
			newText.supportRichText = false;
			newText.horizontalOverflow = HorizontalWrapMode.Overflow;
			newText.verticalOverflow = VerticalWrapMode.Overflow;

			if(textProperties != null) {
				ApplyTextProperties(newText, textProperties);
			}

			return newText;
		}

		/// <summary>
		/// Aspect is preserved so inline sprites keep their proportions inside a line.
		/// </summary>
		public static Image CreateNewImage(Sprite sprite, Transform parent = null, bool raycastTarget = true) {
			GameObject newUIElement = CreateNewEmptyElement("Image", parent);
			newUIElement.hideFlags = HideFlags.NotEditable;

			Image images = newUIElement.AddComponent<Image>();
			images.preserveAspect = true;
			images.sprite = sprite;
			images.raycastTarget = raycastTarget;

			images.hideFlags = HideFlags.NotEditable;

			return images;
		}

		public static QuasaTra CreateNewQuasaTra(Transform parent = null) {
			GameObject newUIElement = CreateNewEmptyElement("QuasaTra", parent);
			QuasaTra collagedText = newUIElement.AddComponent<QuasaTra>();
			// AddComponent for QuasaTra may already have added this group through
			// RequireComponent, and a second one cannot be added.
			VerticalLayoutGroup verticalLayoutGroup = newUIElement.GetComponent<VerticalLayoutGroup>() ?? newUIElement.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroup.hideFlags = HideFlags.NotEditable;
			return collagedText;
		}

		/// <summary>
		/// The Image shows the hyperlink sprite when properties are given; the Button tints it
		/// through the ColorBlock that ApplyMarkup sets.
		/// </summary>
		public static Button CreateNewButton(SnapTextPropertiesDef textProperties = null, Transform parent = null) {
			GameObject newUIElement = CreateNewEmptyElement("Button", parent);
			newUIElement.hideFlags = HideFlags.NotEditable;

			Image images = newUIElement.AddComponent<Image>();
			images.sprite = textProperties == null ? null : textProperties.HyperlinkSprite;
			images.raycastTarget = true;

			Button newButton = newUIElement.AddComponent<Button>();
			newButton.targetGraphic = images;

			// With a parent, the button is stretched over the whole parent rect, so clicking
			// anywhere on the word hits it.
			if(parent != null) {
				RectTransform buttonRect = newButton.transform as RectTransform;
				buttonRect.anchorMin = Vector2.zero;
				buttonRect.anchorMax = Vector2.one;
				buttonRect.offsetMin = Vector2.zero;
				buttonRect.offsetMax = Vector2.zero;
			}

			return newButton;
		}

		/// <summary>
		/// Pairs a plain LineGroup object with a GameObject whose HorizontalLayoutGroup neither
		/// controls nor expands child widths, so each element keeps its own width.
		/// </summary>
		public static LineGroup CreateNewLineGroup(SnapTextPropertiesDef textProperties, string name, Transform parent, bool cleanHierarchy) {
			LineGroup newLineGroup = new LineGroup();
			GameObject newUIElement = CreateNewEmptyElement(name, parent);
			if(cleanHierarchy) {
				newUIElement.hideFlags = HideFlags.HideInHierarchy;
			} else {
				newUIElement.hideFlags = HideFlags.NotEditable;
			}

			newLineGroup.HorizontalLayoutGroup = newUIElement.AddComponent<HorizontalLayoutGroup>();
			newLineGroup.HorizontalLayoutGroup.childForceExpandWidth = false;
			newLineGroup.HorizontalLayoutGroup.childForceExpandHeight = false;
			newLineGroup.HorizontalLayoutGroup.childControlWidth = false;
			newLineGroup.HorizontalLayoutGroup.hideFlags = HideFlags.NotEditable;

			// Only the horizontal part of the anchor is kept, and every row collapses to the
			// middle one: LowerRight becomes MiddleRight. Without properties the line is centered.
			TextAnchor textAnchor = TextAnchor.MiddleCenter;

			if(textProperties != null) {
				if(textProperties.TextAnchor == TextAnchor.UpperLeft ||
					textProperties.TextAnchor == TextAnchor.MiddleLeft ||
					textProperties.TextAnchor == TextAnchor.LowerLeft)
					textAnchor = TextAnchor.MiddleLeft;
				else if(textProperties.TextAnchor == TextAnchor.UpperCenter ||
					textProperties.TextAnchor == TextAnchor.MiddleCenter ||
					textProperties.TextAnchor == TextAnchor.LowerCenter)
					textAnchor = TextAnchor.MiddleCenter;
				else if(textProperties.TextAnchor == TextAnchor.UpperRight ||
					textProperties.TextAnchor == TextAnchor.MiddleRight ||
					textProperties.TextAnchor == TextAnchor.LowerRight)
					textAnchor = TextAnchor.MiddleRight;
			}

			newLineGroup.HorizontalLayoutGroup.childAlignment = textAnchor;

			// Starts at 1 by 1; the parent VerticalLayoutGroup drives width but not height.
			newUIElement.SetSizeDelta(Vector2.one);

			return newLineGroup;
		}


		/// <summary>
		/// Pairs of opening and closing tags. Entries ending in '=' take an argument up to the
		/// closing '&gt;'.
		/// </summary>
		public static readonly HashSet<TextMarkup> TextMarkups = new HashSet<TextMarkup>() {
					new TextMarkup(BOLD_MARKUP, "</b>"),
					new TextMarkup(STRONG_MARKUP, "</strong>"),
					new TextMarkup(ITALIC_MARKUP, "</i>"),
					new TextMarkup(SMALL_MARKUP, "</small>"),
					new TextMarkup(NOMATERIAL_MARKUP, "</nomaterial>"),
					new TextMarkup(COLOR_MARKUP, "</color>"),
					new TextMarkup(SIZE_MARKUP, "</size>"),
					new TextMarkup(WWW_MARKUP, "</www>"),
					new TextMarkup(EVENT_MARKUP, "</event>"),
				};

		/// <summary>
		/// Tags opened and not yet closed during composition; being static, the set is shared by
		/// every QuasaTra.
		/// </summary>
		public static readonly HashSet<string> CurrentMarkups = new HashSet<string>();
		public const string BOLD_MARKUP = "<b>";
		public const string STRONG_MARKUP = "<strong>";
		public const string ITALIC_MARKUP = "<i>";
		public const string SMALL_MARKUP = "<small>";
		public const string NOMATERIAL_MARKUP = "<nomaterial>";
		public const string COLOR_MARKUP = "<color=";
		public const string SIZE_MARKUP = "<size=";
		public const string EVENT_MARKUP = "<event=";
		public const string WWW_MARKUP = "<www=";
		/// <summary>
		/// basicText marks the single-Text path, which keeps the configured anchor and turns
		/// LineSpacing into a multiplier: spacing 4 at size 20 gives (1 + 0.2) * 0.9 = 1.08. The
		/// size check avoids dividing by zero. Otherwise the text is centered in its word box.
		/// </summary>
		public static void ApplyTextProperties(this Text text, SnapTextPropertiesDef textProperties, bool basicText = false) {
			if(textProperties.Font != null) {
				text.font = textProperties.Font;
			}
			text.fontStyle = textProperties.FontStyle;
			text.alignment = basicText ? textProperties.TextAnchor : TextAnchor.MiddleCenter;
			text.fontSize = textProperties.FontSize;
			text.color = textProperties.TextColor;
			text.raycastTarget = textProperties.RaycastTarget;
			text.material = textProperties.TextMaterial;
			if(basicText && text.fontSize != 0) {
				text.lineSpacing = (1 + textProperties.LineSpacing / ((float)text.fontSize)) * 0.9f;
			}
		}

		/// <summary>
		/// Returns a parameter tag's argument including its closing character, or empty. For text
		/// "&lt;color=#ff0000&gt; hi" and markup "&lt;color=" the result is "#ff0000&gt;". A tag
		/// not ending in '=', or an argument with no following space or '&gt;', yields empty.
		/// </summary>
		public static string ReadMarkupArgument(string text, string markup) {
			string arguments = string.Empty;
			if(text.StartsWith(markup) && markup.EndsWith("=")) {
				string content = text.Remove(0, markup.Length);
				int closerIndex = content.IndexOfAny(new[] { ' ', '>' });
				if(closerIndex != -1) {
					arguments = content.Substring(0, closerIndex + 1);
				}
			}
			return arguments;
		}

		public static void ApplyMarkups(this Text text, QuasaTra quasaTra = null) {
			// Applied in the set's enumeration order, which HashSet does not define, so combining
			// small with a size tag can depend on it.
			foreach(var markup in CurrentMarkups) {
				text.ApplyMarkup(markup, quasaTra);
			}
		}

		/// <summary>
		/// Expects the full tag text including any argument, such as "&lt;size=20&gt;"; every
		/// branch is tested, and tag names compare case-insensitively.
		/// </summary>
		public static void ApplyMarkup(this Text text, string markup, QuasaTra quasaTra = null) {
			// Apply bold
			if(markup.Equals(BOLD_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				text.fontStyle |= FontStyle.Bold;
			}

			if(markup.Equals(STRONG_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				text.fontStyle |= FontStyle.Bold;
			}

			// Apply Italic
			if(markup.Equals(ITALIC_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				text.fontStyle |= FontStyle.Italic;
			}

			// Apply Small
			if(markup.Equals(SMALL_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				// Integer division, so an odd size rounds down: 15 becomes 7.
				text.fontSize /= 2;
			}

			// Apply NoMaterial
			if(markup.Equals(NOMATERIAL_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				text.material = null;
			}

			// Apply Color
			if(markup.StartsWith(COLOR_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				string args = TrimArgument(markup, COLOR_MARKUP);
				ColorUtility.TryParseHtmlString(args, out Color color);
				text.color = color;
			}

			// Apply Size
			if(markup.StartsWith(SIZE_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				string args = TrimArgument(markup, SIZE_MARKUP);
				// A non-numeric argument leaves sizeInt at 0, which is then set as the font size.
				int.TryParse(args, out int sizeInt);
				text.fontSize = sizeInt;
			}

			// Apply URL
			if(markup.StartsWith(WWW_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				string args = TrimArgument(markup, WWW_MARKUP);
				text.raycastTarget = true;


				SnapTextPropertiesDef snapTextPropertiesDef = quasaTra != null ? quasaTra.PropertiesDef : null;
				text.color = snapTextPropertiesDef != null ? snapTextPropertiesDef.HyperlinkColor : Color.yellow;

				// The button is parented to the word and stretched over it; args is captured so a
				// click opens the URL from this tag.
				Button btnComp = CreateNewButton(snapTextPropertiesDef, text.transform);
				ColorBlock colorBlockButton = new ColorBlock();
				Color hyperlinkColor = snapTextPropertiesDef != null ? snapTextPropertiesDef.HyperlinkColor : Color.yellow;

				// Multiplying by 0 clears alpha too, so the button is invisible until hovered
				// (alpha 0.7) or pressed (every channel, alpha included, halved).
				colorBlockButton.normalColor = hyperlinkColor * 0;
				colorBlockButton.highlightedColor = new Color(hyperlinkColor.r, hyperlinkColor.g, hyperlinkColor.b, 0.7f);
				colorBlockButton.pressedColor = hyperlinkColor * 0.5f;
				colorBlockButton.disabledColor = Color.black * 0.2f;
				colorBlockButton.colorMultiplier = 1;
				colorBlockButton.fadeDuration = 0.1f;
				btnComp.colors = colorBlockButton;

				btnComp.onClick.AddListener(() => {
					Application.OpenURL(args);
				}
				);
			}

			// Apply EVENT
			if(markup.StartsWith(EVENT_MARKUP, StringComparison.OrdinalIgnoreCase)) {
				string args = TrimArgument(markup, EVENT_MARKUP);
				text.raycastTarget = true;


				SnapTextPropertiesDef snapTextPropertiesDef = quasaTra != null ? quasaTra.PropertiesDef : null;
				text.color = snapTextPropertiesDef != null ? snapTextPropertiesDef.HyperlinkColor : Color.yellow;

				Button btnComp = CreateNewButton(snapTextPropertiesDef, text.transform);
				ColorBlock colorBlockButton = new ColorBlock();
				Color hyperlinkColor = snapTextPropertiesDef != null ? snapTextPropertiesDef.HyperlinkColor : Color.yellow;

				colorBlockButton.normalColor = hyperlinkColor * 0;
				colorBlockButton.highlightedColor = new Color(hyperlinkColor.r, hyperlinkColor.g, hyperlinkColor.b, 0.7f);
				colorBlockButton.pressedColor = hyperlinkColor * 0.5f;
				colorBlockButton.disabledColor = Color.black * 0.2f;
				colorBlockButton.colorMultiplier = 1;
				colorBlockButton.fadeDuration = 0.1f;
				btnComp.colors = colorBlockButton;

				if(quasaTra != null) {
					// The event is looked up by name at click time, so entries added to Events
					// after the build are still found; if none matches, nothing happens. Without a
					// QuasaTra no listener is added.
					btnComp.onClick.AddListener(() => {
						QuasaTraEvent textEvent = quasaTra.Events.FirstOrDefault(e => e.Name.Equals(args));
						textEvent?.Invoke();
					}
					);
				}
			}
		}

		/// <summary>
		/// Removes the tag name and any trailing '&gt;' characters: "&lt;size=20&gt;" with
		/// "&lt;size=" gives "20".
		/// </summary>
		private static string TrimArgument(string fullMarkup, string markupName) {
			string command = fullMarkup.Remove(0, markupName.Length);
			if(command.EndsWith(">")) {
				command = command.TrimEnd('>');
			}

			return command;
		}

		/// <summary>
		/// Measures one line's height by laying out a single space with the open markups applied,
		/// then destroys the probe; DontSave keeps it out of saved scenes while it exists.
		/// </summary>
		public static float RenderTextHeight(QuasaTra quasaTra) {
			Text text = CreateNewText(quasaTra != null ? quasaTra.PropertiesDef : null, " ");
			text.ApplyMarkups(quasaTra);

			text.gameObject.hideFlags |= HideFlags.DontSave;
			text.CalculateLayoutInputVertical();
			float renderHeight = text.preferredHeight;
			RunUtil.SmartDestroy(text.gameObject);

			return renderHeight;
		}

		public static void SetSizeDelta(this Component component, Vector2 widthHeight) {
			(component.transform as RectTransform).sizeDelta = widthHeight;
		}

		public static void SetSizeDelta(this GameObject uiObject, Vector2 widthHeight) {
			(uiObject.transform as RectTransform).sizeDelta = widthHeight;
		}

		/// <summary>
		/// Gives the rect's actual width and height, or 1 by 1 when the component has no
		/// RectTransform.
		/// </summary>
		public static Vector2 GetRealSize(this Component component) {
			RectTransform rectTransform = component.transform as RectTransform;
			if(rectTransform == null) {
				return Vector2.one;
			}
			Rect rect = rectTransform.rect;
			return new Vector2(rect.width, rect.height);
		}
	}
}
