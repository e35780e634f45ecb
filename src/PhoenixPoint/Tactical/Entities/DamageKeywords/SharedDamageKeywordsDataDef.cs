/*
 * Single def asset holding one reference for each common damage keyword def. Each field is typed
 * by its keyword class: several share AddStatusDamageKeywordDataDef or StunDamageKeywordDataDef.
 * Blast, burning, goo and mist use the plain DamageKeywordDef.
 */
using Base;
using Base.Defs;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
	[DontCreateDefaultDefInstance]
	[UnityEngine.CreateAssetMenu(fileName = "SharedDamageKeywordsDataDef", menuName = "Defs/Payload/Shared Keywords Data", order = -100)]
	public class SharedDamageKeywordsDataDef : BaseDef
	{
		public PiercingDamageKeywordDataDef PiercingKeyword;

		public DamageKeywordDef DamageKeyword;

		public DamageKeywordDef BlastKeyword;

		public SyphoningDamageKeywordDataDef SyphonKeyword;
		public ShreddingDamageKeywordDataDef ShreddingKeyword;
		public AddStatusDamageKeywordDataDef AcidKeyword;
		public AddStatusDamageKeywordDataDef BleedingKeyword;
		public AddStatusDamageKeywordDataDef PoisonousKeyword;
		public AddStatModificationDamageKeywordDataDef PsychicKeyword;
		public AddStatusDamageKeywordDataDef ViralKeyword;
		public StunDamageKeywordDataDef SonicKeyword;
		public StunDamageKeywordDataDef ShockKeyword;
		public AddStatusDamageKeywordDataDef ParalysingKeyword;
		public DamageKeywordDef BurningKeyword;
		public DamageKeywordDef GooKeyword;
		public DamageKeywordDef MistKeyword;
	}
}
