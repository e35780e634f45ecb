using Base.Defs;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTags
{
	/// <summary>
	/// A country that characters come from, with the names given there.
	/// </summary>
	[CreateAssetMenu(fileName = "CountryDef", menuName = "Defs/GameTags/CountryDef")]
	public class CountryDef : BaseDef
	{
		public string[] MaleFirstNames = new string[0];
		public string[] FemaleFirstNames = new string[0];
		public string[] LastNames = new string[0];

		/// <summary>
		/// A first name of the given sex and a last name, drawn at random. A character of no sex
		/// draws from both first-name lists.
		/// </summary>
		public string GetRandomCharacterName(GeoCharacterSex sex)
		{
			string[] firstNames;
			switch (sex)
			{
				case GeoCharacterSex.Male:
					firstNames = MaleFirstNames;
					break;
				case GeoCharacterSex.Female:
					firstNames = FemaleFirstNames;
					break;
				default:
					firstNames = new string[MaleFirstNames.Length + FemaleFirstNames.Length];
					MaleFirstNames.CopyTo(firstNames, 0);
					FemaleFirstNames.CopyTo(firstNames, MaleFirstNames.Length);
					break;
			}

			string firstName = Pick(firstNames);
			string lastName = Pick(LastNames);
			return string.IsNullOrEmpty(firstName) ? lastName : string.IsNullOrEmpty(lastName) ? firstName : firstName + " " + lastName;
		}

		private static string Pick(string[] names)
		{
			return names == null || names.Length == 0 ? null : names[Random.Range(0, names.Length)];
		}
	}
}
