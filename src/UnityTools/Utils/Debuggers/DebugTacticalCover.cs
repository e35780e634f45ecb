/*
 * A MonoBehaviour marked ExecuteAlways, so it runs in edit mode as well as play mode, exposing a
 * scene-debug hook that takes a DbgContext.
 */
using UnityEngine;
using Base.Utils.Dbg;
using PhoenixPoint.Tactical;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.Entities;

namespace UnityTools.Utils.Debuggers
{
	[ExecuteAlways]
	public class DebugTacticalCover : MonoBehaviour
	{
        #region Scene Debug
        public void DrawSceneDebug(DbgContext ctx)
		{
			
		}
        #endregion
    }
}
