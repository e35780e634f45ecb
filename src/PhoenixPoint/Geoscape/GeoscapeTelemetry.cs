using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape
{
	/// <summary>
	/// Utility helpers for extracting telemetry-safe data from Geoscape entities.
	/// </summary>
	public class GeoscapeTelemetry
	{
		/// <summary>
		/// Builds a hash of class names from a character's specialization classes.
		/// Format: sorted class names joined by '-' or "None" if no specializations are present.
		/// </summary>
		public static string ExtractClassHash(GeoCharacter character)
		{
			var specializations = character.Progression?.GetSpecializations();
			// A null Progression and an empty list both give "None".
			if (specializations == null || !specializations.Any())
			{
				return "None";
			}
			// Names are not deduplicated here, so two specializations of one class give
			// "Assault-Assault". Sniper and Assault give "Assault-Sniper".
			var classNames = specializations
				.Select(s => s.ClassTag.className)
				.OrderBy(name => name);
			return string.Join("-", classNames);
		}

		/// <summary>
		/// Overload: accepts an enumerable of alien mutation classes and returns sorted, deduplicated,
		/// non-empty class names joined by '-' or "None" if no mutations are present.
		/// </summary>
		public static string ExtractClassHash(System.Collections.Generic.IEnumerable<GeoAlienMutationClass> mutations)
		{
			// The sequence is enumerated twice, once here and once below.
			if (mutations == null || !mutations.Any())
				return "None";
			// If every name is empty, the result is an empty string, not "None".
			var classNames = mutations
				.Select(mutation => mutation.ClassDef.Name)
				.Where(name => !string.IsNullOrEmpty(name))
				.Distinct()
				.OrderBy(name => name);
			return string.Join("-", classNames);
		}
	}
}
