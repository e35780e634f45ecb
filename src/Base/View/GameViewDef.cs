using UnityEngine;
using Base.Defs;
using Base.Input;
using Base.UI;

namespace Base.View
{
	/// <summary>
	/// Data asset listing the UI layers, state machine prefab, initial camera name and input maps
	/// for a game view.
	/// </summary>
	[CreateAssetMenu(fileName="GameViewDef", menuName="Defs/View/GameView")]
	public class GameViewDef : BaseDef
	{
		public UILayerDef[] LoadedLayers;

		public Animator StateMachinePrefab;
		public string InitialCamera;

		public InputMapDef[] InitialInputMaps;
	}
}
