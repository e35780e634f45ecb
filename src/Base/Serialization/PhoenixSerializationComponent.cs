/*
 * Extends the base serialization component with localized error texts, one for each save, delete
 * and overwrite failure case. It adds no behaviour, so reading and writing work exactly as in the
 * base.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Platforms;
using Base.Rendering.ObjectRendering;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Maths;
using Base.UI;
using Base.UI.MessageBox;
using Base.UI.VideoPlayback;
using UnityEngine;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Core;

namespace Base.Serialization
{
	/// <summary>
	/// Same early order as the base, so its Unity callbacks run before components at the default
	/// order 0.
	/// </summary>
	[DefaultExecutionOrder(-200)]
	public class PhoenixSerializationComponent : SerializationComponent
	{

		public LocalizedTextBind ErrorMsgOnManualSave;
		public LocalizedTextBind ErrorMsgOnSavingCurrentGeosacpe;
		public LocalizedTextBind ErrorMsgOnSavingTacticalRestart;
		public LocalizedTextBind ErrorMsgOnSavingAutosave;
		public LocalizedTextBind ErrorMsgOnSavingQuicksave;
		public LocalizedTextBind ErrorMsgOnDeleting;
		public LocalizedTextBind ErrorMsgOnOverwrite;
	}
}
