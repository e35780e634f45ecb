/*
 * Starts the game in its Awake; order -95 runs it after order -150 scripts such as Game.
 */
using UnityEngine;

namespace Base.Core {
    [DefaultExecutionOrder(-95)]
    public class GameStarter95 : MonoBehaviour {
        private void Awake() {
            GetComponent<Game>().StartGameAtExactlyTheRightMoment();
        }
    }
}
