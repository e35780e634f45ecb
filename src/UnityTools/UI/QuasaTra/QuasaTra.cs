/*
 * Lays out a string as UI text inside a vertical layout, either as one Unity Text or, when markup
 * or inline image names are found, as a stack of line groups built from the text. Setting Text,
 * VerticalOverflow or CompositionMode calls UpdateContent. UpdateContent destroys earlier children
 * and line groups, measures a single line height, builds the new content and stores the resulting
 * rect size. With ManualUpdateOnly off, Update and OnEnable rebuild whenever the rect size differs
 * from that stored size. Open markups live in RunUtil's static set and are cleared after each
 * build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SETUtil.Common.Extend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityTools.UI.QuasaTra {
	[ExecuteAlways]
	[RequireComponent(typeof(VerticalLayoutGroup))]
	[RequireComponent(typeof(LayoutElement))]
	public class QuasaTra : UIBehaviour {
		/// <summary>
		/// Chooses the build path in UpdateContent: Always composes line groups, Auto composes only
		/// when TextContainsMarkups finds a tag or image name, and None always builds a single
		/// Text.
		/// </summary>
		public enum ECompositionMode {
			Always,
			Auto,
			None,
		}

		[Serializable]
		public class PaddingProperties {
			public int left;
			public int right;
			public int top;
			public int bottom;

			/// <summary>
			/// Builds a new RectOffset on each conversion, passing the fields in the left, right,
			/// top, bottom order the constructor takes.
			/// </summary>
			public static implicit operator RectOffset(PaddingProperties paddingProperties) {
				return new RectOffset(paddingProperties.left, paddingProperties.right, paddingProperties.top, paddingProperties.bottom);
			}
		}

		public SnapTextPropertiesDef PropertiesDef;

		public PaddingProperties Padding = new PaddingProperties();
		/// <summary>
		/// When true, resizing never triggers a rebuild, so UpdateContent must be called directly
		/// or through the property setters.
		/// </summary>
		public bool ManualUpdateOnly = true;
		/// <summary>
		/// Targets for event markup: a click looks up the first entry whose Name equals the tag
		/// argument.
		/// </summary>
		public List<QuasaTraEvent> Events = new List<QuasaTraEvent>();

		[SerializeField]
		[HideInInspector]
		private string _text = string.Empty;
		public string Text {
			get {
				return _text;
			}
			// Rebuilds only when the value differs, so assigning the same string does no work.
			set {
				if(!_text.Equals(value)) {
					_text = value;
					UpdateContent();
				}
			}
		}

		[SerializeField]
		[HideInInspector]
		private bool _cleanHierarchy = true;
		public bool CleanHierarchy {
			get {
				return _cleanHierarchy;
			}
			// Unlike the other setters this does not rebuild; the new value takes effect on the
			// next UpdateContent.
			set {
				if(_cleanHierarchy == value) {
					return;
				}
				_cleanHierarchy = value;
			}
		}

		[SerializeField]
		[HideInInspector]
		private bool _verticalOverflow = true;
		public bool VerticalOverflow {
			get {
				return _verticalOverflow;
			}
			set {
				if(_verticalOverflow == value) {
					return;
				}
				_verticalOverflow = value;
				UpdateContent();
			}
		}

		[SerializeField]
		[HideInInspector]
		private ECompositionMode m_compositionMode = ECompositionMode.Auto;
		public ECompositionMode CompositionMode {
			get {
				return m_compositionMode;
			}
			set {
				if(m_compositionMode == value) {
					return;
				}
				m_compositionMode = value;
				UpdateContent();
			}
		}

		/// <summary>
		/// Line groups created by the last composition; each is removed from this list and
		/// destroyed before the next build.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private List<LineGroup> _lines = new List<LineGroup>();

		private VerticalLayoutGroup _verticalLayoutGroup;
		private LayoutElement _layoutElement;
		/// <summary>
		/// Rect size at the end of the last UpdateContent, reset to zero when a build starts;
		/// Update and OnEnable compare against it to detect a resize.
		/// </summary>
		private Vector2 _sizeDeltaRecord = Vector2.zero;

		public void UpdateContent() {
			string content = string.Copy(_text);
			_sizeDeltaRecord = Vector2.zero;
			// Layout components are found or added lazily and configured once: the group drives
			// child width but leaves each line's height alone.
			if(_verticalLayoutGroup == null) {
				_verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
				if(_verticalLayoutGroup == null) {
					_verticalLayoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
				}
				_verticalLayoutGroup.hideFlags = HideFlags.NotEditable;
				_verticalLayoutGroup.childControlHeight = false;
				_verticalLayoutGroup.childControlWidth = true;
				_verticalLayoutGroup.childForceExpandHeight = false;
				_verticalLayoutGroup.childForceExpandWidth = true;
			}

			if(_layoutElement == null) {
				_layoutElement = GetComponent<LayoutElement>();
				if(_layoutElement == null) {
					_layoutElement = gameObject.AddComponent<LayoutElement>();
				}
				_layoutElement.hideFlags = HideFlags.NotEditable;
			}

			if(PropertiesDef != null) {
				_verticalLayoutGroup.spacing = PropertiesDef.LineSpacing;
				_verticalLayoutGroup.childAlignment = PropertiesDef.TextAnchor;
			}
			_verticalLayoutGroup.padding = Padding;


			// Iterates a copy because RemoveLineGroup edits _lines.
			foreach(LineGroup lineGroup in _lines.ToArray()) {
				RemoveLineGroup(lineGroup);
			}

			// Any remaining children, such as a Text from BuildSimpleText, are destroyed too, so
			// the object holds only what this build creates.
			foreach(Transform child in SETUtil.SceneUtil.CollectAllChildren(transform, false)) {
				if(child != null) {
					RunUtil.SmartDestroy(child.gameObject);
				}
			}
			// A provisional size is set first: unbounded width, and the height of one line
			// measured with the currently open markups. Rebuilding the parent's layout then makes
			// GetRealSize below return the rect the parent actually grants.
			_layoutElement.preferredWidth = float.MaxValue;
			_layoutElement.preferredHeight = RunUtil.RenderTextHeight(this);
			Transform parentTransform = transform.parent;
			RectTransform rectTransform = GetComponent<RectTransform>();
			LayoutRebuilder.ForceRebuildLayoutImmediate(parentTransform != null ? parentTransform.GetComponent<RectTransform>() : rectTransform);

			if(CompositionMode == ECompositionMode.Always || (CompositionMode == ECompositionMode.Auto && TextContainsMarkups(content))) {
				BuildTextComposition(content);
			} else {
				BuildSimpleText(content);
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
			// Markups left open at the end of the text must not carry over into the next build or
			// into another QuasaTra, since the set is static.
			RunUtil.CurrentMarkups.Clear();
			// Recorded after the final rebuild, so Update sees no difference until the rect is
			// resized from outside.
			_sizeDeltaRecord = this.GetRealSize();
		}

		/// <summary>
		/// Returns true on the first inline image name or opening tag found anywhere in the text,
		/// matched case-sensitively; closing tags alone do not count.
		/// </summary>
		public bool TextContainsMarkups(string text) {
			if(PropertiesDef && PropertiesDef.InlineImagesDef) {
				foreach(InlineImage inlineImage in PropertiesDef.InlineImagesDef.InlineImages) {
					if(text.Contains(inlineImage.Name)) {
						return true;
					}
				}
			}
			foreach(TextMarkup markup in RunUtil.TextMarkups) {
				if(text.Contains(markup.Start)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A new LineGroup consumes text from the front of the string, passed by reference, until
		/// the string is empty or a stop condition holds. The widest line and the estimated total
		/// height go to the layout element.
		/// </summary>
		public void BuildTextComposition(string text) {
			int linesCount = 0;
			float maxLineX = 0;
			float maxLineY = 0;

			while(text.Length > 0) {
				// Leading spaces are dropped so no line starts with a blank.
				if(text.StartsWith(" ")) {
					text = text.Remove(0, 1);
					continue;
				}

				LineGroup lineGroup = RunUtil.CreateNewLineGroup(PropertiesDef, $"Line Group {_lines.Count}", transform, _cleanHierarchy);
				_lines.Add(lineGroup);
				lineGroup.WriteText(ref text, this);
				// Estimate is this line's height plus spacing, times the number of lines so far: a
				// 20 unit line with spacing 4 as the third line gives 72.
				float currentLineY = (lineGroup.HorizontalLayoutGroup.GetRealSize().y + (PropertiesDef ? PropertiesDef.LineSpacing : 0)) * _lines.Count;
				maxLineY = Mathf.Max(maxLineY, currentLineY);
				maxLineX = Mathf.Max(maxLineX, lineGroup.CurrentContentSize.x);

				// Applies only with overflow off. With a rect 100 high and padding 5 top and
				// bottom, writing stops once the estimate exceeds 90, so in the example above the
				// fourth line (96) is removed.
				bool isAfterVerticalLimit = !_verticalOverflow && currentLineY + Padding.top > this.GetRealSize().y - Padding.bottom;
				// A line that received no elements ends composition unless the last WriteText
				// raised the ExpectedEmptyLineGroup flag.
				bool isEmptyLine = !LineGroup.WriteTextExecutionInfo.ContainsFlag(LineGroup.ExecutionInfo.ExpectedEmptyLineGroup) && lineGroup.Elements.Count == 0;
				bool shouldStopWriting = isAfterVerticalLimit || isEmptyLine;

				if(shouldStopWriting) {
					RemoveLineGroup(lineGroup);
					break;
				}

				linesCount++;
				// Caps the loop at one line per character of the stored text.
				if(linesCount > _text.Length) {
					break;
				}
			}

			_layoutElement.preferredWidth = maxLineX;
			_layoutElement.preferredHeight = maxLineY;
		}

		/// <summary>
		/// The whole string goes into one Text as wide as this rect. Its height follows the text
		/// when overflow is on; otherwise it is the rect height minus vertical padding.
		/// </summary>
		public Text BuildSimpleText(string text, HorizontalWrapMode horizontalWrapMode = HorizontalWrapMode.Wrap) {
			Text newText = RunUtil.CreateNewText(PropertiesDef, text, transform);
			if(_cleanHierarchy) {
				newText.gameObject.hideFlags |= HideFlags.HideInHierarchy;
			}

			if(PropertiesDef) {
				newText.ApplyTextProperties(PropertiesDef, true);
			}

			if(_verticalOverflow) {
				// The fitter sets the Text's height to its preferred height, so the size read
				// below includes every wrapped line.
				ContentSizeFitter sizeFitter = newText.gameObject.AddComponent<ContentSizeFitter>();
				sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				sizeFitter.SetLayoutVertical();
			}

			newText.CalculateLayoutInputVertical();
			Vector2 text_Old_Size = this.GetRealSize();
			Vector2 text_NewSize = newText.GetRealSize();
			newText.SetSizeDelta(new Vector2(text_Old_Size.x, _verticalOverflow ? text_NewSize.y : text_Old_Size.y - Padding.top - Padding.bottom));
			newText.rectTransform.localPosition = Vector3.zero;
			newText.horizontalOverflow = horizontalWrapMode;
			newText.verticalOverflow = VerticalOverflow ? VerticalWrapMode.Overflow : VerticalWrapMode.Truncate;

			newText.CalculateLayoutInputHorizontal();

			// The Text's preferred size replaces the provisional values set in UpdateContent.
			_layoutElement.preferredWidth = newText.preferredWidth;
			_layoutElement.preferredHeight = newText.preferredHeight;

			return newText;
		}

		private void RemoveLineGroup(LineGroup line) {
			_lines.Remove(line);
			RunUtil.SmartDestroy(line.GameObject);
		}

		/// <summary>
		/// Runs every frame, also in edit mode because of ExecuteAlways, but rebuilds only when
		/// automatic updates are on and the size changed.
		/// </summary>
		private void Update() {
			if(!ManualUpdateOnly && _sizeDeltaRecord != transform.GetRealSize()) {
				UpdateContent();
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			if(!ManualUpdateOnly && _sizeDeltaRecord != transform.GetRealSize()) {
				UpdateContent();
			}
		}
	}
}
