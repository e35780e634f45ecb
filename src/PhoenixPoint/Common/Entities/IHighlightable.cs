/*
 * Highlight control over renderers: toggling with friendly and ability flags, setting a special
 * shader, listing renderers and checking highlight tags.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	public interface IHighlightable
	{
		bool Highlight(bool highlight, bool friendly, bool ability);

		void SetSpecialShader(Shader shader);

		IEnumerable<Renderer> GetHighlightableRenderers();

		bool HasHighlightGameTag(GameTagDef gameTag);
	}
}
