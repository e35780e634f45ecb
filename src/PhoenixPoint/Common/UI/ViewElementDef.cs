using Base.Defs;
using Base.UI;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
	/// <summary>
	/// How an entity is shown: its names, description, icons, color and place in lists.
	/// </summary>
	[CreateAssetMenu(fileName = "ViewElementDef", menuName = "Defs/UI/ViewElementDef")]
	public class ViewElementDef : BaseDef
	{
		public string Name;
		public LocalizedTextBind DisplayName1;
		public LocalizedTextBind DisplayName2;
		public LocalizedTextBind Description;
		public LocalizedTextBind Category;
		/// <summary>
		/// Set when the localized name takes parameters, so callers fill it in instead of showing
		/// DisplayName1 as it is.
		/// </summary>
		public bool HasLocalizationParams;

		public Sprite SmallIcon;
		public Sprite LargeIcon;
		public Sprite InventoryIcon;
		public Sprite RosterIcon;
		public Sprite DeselectIcon;
		public Color Color = Color.white;

		/// <summary>
		/// Lower values are listed first.
		/// </summary>
		public int DisplayPriority;

		public CharacterBuilderViewParametersDef BuilderViewParamDef;

		public string GetName()
		{
			return DisplayName1.Localize();
		}

		/// <summary>
		/// The localized description with its placeholders filled from the given object.
		/// </summary>
		public string GetInterpolatedDescription(object source)
		{
			return InterpolatableParser.Parse(source, Description.Localize());
		}
	}
}
