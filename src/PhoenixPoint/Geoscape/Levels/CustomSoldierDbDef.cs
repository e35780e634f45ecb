/*
 * Holds a weighted set of preset soldier identities and returns new random identities built from
 * them, picked either from the whole set or only from those of one sex.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
	[CreateAssetMenu(fileName = "CustomSoldierDbDef ", menuName = "Defs/Levels/CustomSoldierDbDef")]
	public class CustomSoldierDbDef : BaseDef, ICharacterIdentityDataSource
	{
		[Tooltip("Weightning for using soldier from this set when a random soldier is picked. If <= 0 this set will not be used.")]
		public float WeightMultiplier = 1.0f;
		[Tooltip("Set of customized soldiers. If empty, this set will not be used.")]
		public List<CharacterIdentity> Soldiers = new List<CharacterIdentity>();

		/// <summary>
		/// Gives zero for an empty list, so an empty set never wins a weighted pick whatever its
		/// multiplier is; otherwise it returns the multiplier unchanged.
		/// </summary>
		public float Weight
		{
			get
			{
				if (Soldiers.Count <= 0)
					return 0.0f;
				return WeightMultiplier;
			}
		}

		public CharacterIdentity GenerateRandomSoldierIdentity(GeoCharacterSex sex = GeoCharacterSex.None)
		{
			CharacterIdentity identity = null;
			if (sex == GeoCharacterSex.None)
				identity = UnityUtil.GetRandomElement(Soldiers, null);
			else
				identity = UnityUtil.GetRandomElement(Soldiers.Where((i) => (i.Sex == sex)).ToList(), null);
			// The result is a new object rather than the stored entry; CopyFrom fills it from the
			// picked identity, with the Random option used for empty values.
			var ident = new CharacterIdentity();
			ident.CopyFrom(identity, CharacterIdentity.EmptyReplaceOperation.Random);
			return ident;
		}
	}
}
