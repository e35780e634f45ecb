/*
 * Exposes a language source's data through a settable SourceData property.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface ILanguageSource
	{ 
		LanguageSourceData SourceData { get; set; }
    }
}
