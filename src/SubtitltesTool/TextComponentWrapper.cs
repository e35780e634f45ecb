/*
 * Adapter over a UI Text and its optional Image, Shadow and Outline, so styling calls need no
 * component checks; each setter does nothing when its target is missing. Awake finds the Text if
 * none is assigned. Init must run before the background, shadow and outline setters take effect,
 * since only it looks those up.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace SubtitltesTool
{
	public class TextComponentWrapper : MonoBehaviour {

		[SerializeField]
		Text standartTextComponent;
		Image backgroundComponent;
		Shadow shadowComponent;
		Outline outlineComponent;
		Localize LocComponent;

	    public void Awake()
	    {
			if(standartTextComponent == null)
	        {
				standartTextComponent = GetComponentInChildren<Text>();
	        }
	    }

	    /// <summary>
	    /// Non-empty text is a term set on the Localize component beside the Text, fetched once and
	    /// cached, so that component is required; empty text is written directly.
	    /// </summary>
	    public void SetText(string text)
		{
			if (standartTextComponent != null)
			{
				if(LocComponent == null)
	            {
					LocComponent = standartTextComponent.GetComponent<Localize>();
	            }
				if (!string.IsNullOrEmpty(text))
				{
					LocComponent.SetTerm(text);
				}
				else
				{
					standartTextComponent.text = text;
				}
			}
		}

		internal void Init()
		{
			// Each lookup takes the first match on this object or its children.
			backgroundComponent = GetComponentInChildren<Image>();
			shadowComponent = GetComponentInChildren<Shadow>();
			outlineComponent = GetComponentInChildren<Outline>();
		}

		public void SetTextColor(Color color)
		{
			if (standartTextComponent != null)
			{
				standartTextComponent.color = color;
			}
		}

		internal void SetOutlineBorder(Vector2 distance)
		{
			if (outlineComponent != null)
			{
				outlineComponent.effectDistance = distance;
			}
		}

		internal void SetFontStyle(FontStyle fontStyle)
		{
			if (standartTextComponent != null)
			{
				standartTextComponent.fontStyle = fontStyle;
			}
		}

		internal void SetFont(string fontName, FontsContainer fonts)
		{
	        if (standartTextComponent != null)
	        {
	            // The font is assigned exactly as the container returns it for that name.
	            Font font =  fonts.GetFontByName(fontName);
				standartTextComponent.font = font;
	        }
	    }

		internal void SetFontSize(int fontSize)
		{
			if (standartTextComponent != null)
			{
				standartTextComponent.fontSize = fontSize;
			}
		}

		internal void SetOutlineColor(Color outlineColour)
		{
			if (outlineComponent != null)
			{
				outlineComponent.effectColor = outlineColour;
			}
		}
		internal void SetBackgroundColor(Color outlineColour)
		{
	        if (backgroundComponent != null)
	        {
	            backgroundComponent.color = outlineColour;
	        }
	    }

		internal void SetAlignment(TextAnchor textAnchor)
		{
			if (standartTextComponent != null)
			{
				standartTextComponent.alignment = textAnchor;
			}
		}

		internal void SetShadowColor(Color backColor)
		{
	        if (shadowComponent != null)
	        {
	            shadowComponent.effectColor = backColor;
	        }
	    }

		/// <summary>
		/// Always false; only the standard Text path exists.
		/// </summary>
		internal bool IsTMPUsed()
		{
			return false;
		}

		/// <summary>
		/// Height of the Text's RectTransform; needs an assigned Text.
		/// </summary>
		internal float GetTotalTextHeight()
		{
			RectTransform textTrans = null;
			if (standartTextComponent != null)
			{
				textTrans = standartTextComponent.transform as RectTransform;
			}
			return textTrans.rect.height;
		}
	}
}
