/*
 * Shows one resource as an icon and a number. Both are coloured from the resource's entry in a
 * named definition list, or from a default colour. The SetResource overloads look up that entry by
 * resource name. Those taking a ResourceUnit or a ResourceType also store the amount in _res, so
 * UpdateValueForFaction can later colour the number by whether a faction can afford it. The text
 * setters use the primary or warning colour from Colors.
 */
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class ResourceIconContainer : MonoBehaviour
	{
		[LinkableUIAsset]
		public Image Icon;

		[LinkableUIAsset]
		public Text Value;

		/// <summary>
		/// Supplies the primary and warning colours. UpdateValueForFaction does nothing when it is
		/// unassigned, while the text setters read it directly.
		/// </summary>
		public UIColorsDef Colors;

		/// <summary>
		/// When this is unassigned, lookups find no definition, which leaves the icon sprite null
		/// and applies the default colour.
		/// </summary>
		public NamedListDef ResourcesDef;

		public Color DefaultColor;

		/// <summary>
		/// The amount from the last ResourceUnit or ResourceType overload; the string overloads
		/// leave it unchanged.
		/// </summary>
		private ResourceUnit _res;

		public void SetResource(ResourceUnit res, bool setColors = true, bool hideIfZero = false)
		{
			_res = res;
			// With hideIfZero, a zero amount hides the whole container, but _res has already been
			// stored.
			if (hideIfZero && res.Value == 0f)
			{
				base.gameObject.SetActive(value: false);
				return;
			}
			base.gameObject.SetActive(value: true);
			ViewElementDef viewElementDef = ResourcesDef?.GetDef(res.Type.ToString()) as ViewElementDef;
			Icon.sprite = viewElementDef?.SmallIcon;
			Value.text = res.Value.ToString();
			// Passing false for setColors forces the default colour even when a definition was
			// found.
			SetColors(setColors ? viewElementDef : null);
		}

		public void SetResource(string resName, float resValue, bool setColors = true)
		{
			ViewElementDef viewElementDef = ResourcesDef?.GetDef(resName) as ViewElementDef;
			Icon.sprite = viewElementDef?.SmallIcon;
			Value.text = resValue.ToString();
			SetColors(setColors ? viewElementDef : null);
		}

		public void SetResource(string resName, int resValue, bool setColors = true)
		{
			ViewElementDef viewElementDef = ResourcesDef?.GetDef(resName) as ViewElementDef;
			Icon.sprite = viewElementDef?.SmallIcon;
			Value.text = resValue.ToString();
			SetColors(setColors ? viewElementDef : null);
		}

		public void SetResource(ResourceType res, int value, bool setColors = true)
		{
			ViewElementDef viewElementDef = ResourcesDef?.GetDef(res.ToString()) as ViewElementDef;
			_res = new ResourceUnit(res, value);
			Icon.sprite = viewElementDef?.SmallIcon;
			Value.text = value.ToString();
			SetColors(setColors ? viewElementDef : null);
		}

		public void SetResource(ResourceType res, float value, bool setColors = true)
		{
			ViewElementDef viewElementDef = ResourcesDef?.GetDef(res.ToString()) as ViewElementDef;
			_res = new ResourceUnit(res, value);
			Icon.sprite = viewElementDef?.SmallIcon;
			Value.text = value.ToString();
			SetColors(setColors ? viewElementDef : null);
		}

		private void SetColors(ViewElementDef def)
		{
			if (def != null)
			{
				Icon.color = def.Color;
				Value.color = def.Color;
				return;
			}
			Icon.color = DefaultColor;
			Value.color = DefaultColor;
		}

		public void SetImageAndText(Sprite sprite, string text, bool valid = true)
		{
			Icon.sprite = sprite;
			Value.text = text;
			Value.color = (valid ? Colors.PrimaryUIColor : Colors.WarningUIColor);
		}

		public void SetText(string text, bool valid = true)
		{
			Value.text = text;
			Value.color = (valid ? Colors.PrimaryUIColor : Colors.WarningUIColor);
		}

		public void SetAffordability(bool affordable)
		{
			Value.color = (affordable ? Colors.PrimaryUIColor : Colors.WarningUIColor);
		}

		public void UpdateValueForFaction(GeoFaction faction)
		{
			// Compares the wallet against the remembered amount, so the colour reflects only the
			// last ResourceUnit or ResourceType call.
			if (!(Colors == null))
			{
				if (faction.Wallet.HasResources(_res))
				{
					Value.color = Colors.PrimaryUIColor;
				}
				else
				{
					Value.color = Colors.WarningUIColor;
				}
			}
		}
	}
}
