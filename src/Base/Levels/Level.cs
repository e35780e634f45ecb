/*
 * Drives a level through its load, play and unload lifecycle as a state machine. LoadCrt,
 * SetCurrentCrt and UnloadCrt each set a state, and that notifies the registered
 * ILevelStateListeners. The listeners react by queuing coroutines with WaitFor, and the level runs
 * that queue through CallWaiters before it moves on. Savegames come in as LevelParams that are
 * SavegameMetaData and go out through WriteSavegame. Both directions use a single
 * LevelSerializedData built from the ISavegameProvider component.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization;
using Base.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Base.Levels
{
    /// <summary>
    /// Lower execution order runs earlier, so Unity calls this component's event methods before
    /// those of NavMeshMap (-60) and of default-order scripts.
    /// </summary>
    [DefaultExecutionOrder( -90 )]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public sealed class Level : DefineableBehavior, IDebugInfoWriter
    {
        /// <summary>
        /// Uninitialized holds before Initialize and after Done. Initialize moves to NotLoaded,
        /// LoadCrt to Loading then Loaded, SetCurrentCrt switches between Loaded and Playing, and
        /// UnloadCrt goes to Unloading then NotLoaded.
        /// </summary>
        public enum State
        {
            Uninitialized             = -1,
            NotLoaded                 = 0,
            Loading                   = 1,
            Loaded                    = 2,
            Unloading                 = 3,
            Playing                   = 5,
        }

        /// <summary>
        /// Set while listeners are being notified. A SetState call made meanwhile only records the
        /// latest request in _nextState, which is applied once the notification loop ends.
        /// </summary>
        bool  _inStateTransition;
        State _nextState;
        Game  _game;

        public  List<SceneReference> Scenes = new List<SceneReference>();
        public State CurrentState { get; private set; } = State.Uninitialized;

        public  LevelDef                                          LevelDef  => this.Def<LevelDef>();
        public  ILevelParams                                      LevelParams     { get; set; }
        public  Base.Serialization.SavegameMetaData               SavegameMetaData     { get; private set; }
        [NonSerialized] public readonly List<string>              AdditionalSceneNames = new List<string>();
        readonly        PrioritizedList<ILevelStateListener>      _stateChangedListeners = new PrioritizedList<ILevelStateListener>();
        readonly        PrioritizedList<IEnumerator<NextUpdate>>  _crtsToWaitFor    = new PrioritizedList<IEnumerator<NextUpdate>>();

        public string[] SceneNames => Scenes.Select( sceneRef => sceneRef.SceneName ).ToArray();
        
        public bool IsPlaying => CurrentState == State.Playing;
        /// <summary>
        /// Looked up on the Game object at each access, so it only works after Initialize has set
        /// _game.
        /// </summary>
        public SerializationComponent SerializationComponent { get { return _game.GetComponent<SerializationComponent>(); } }

        public bool ContainsObject( GameObject obj )
        {
            return ContainsScene( obj.scene );
        }

        /// <summary>
        /// A scene belongs to the level if it matches one of its SceneReferences, or if its name is
        /// in AdditionalSceneNames, compared case-insensitively.
        /// </summary>
        public bool ContainsScene( Scene scene )
        {
            return Scenes.Any( s => s.IsSameScene( scene ) ) ||
                   AdditionalSceneNames.Contains( scene.name, StringComparer.OrdinalIgnoreCase );
        }

        public override
        void Initialize( )
        {
            _game = GameUtl.Game().GetComponent<Game>();
            RefreshLevelStateListeners();
            // Moving from Uninitialized to NotLoaded already notifies the listeners just gathered.
            SetState( State.NotLoaded );
        }

        public override
        void Done( )
        {
            SetState( State.Uninitialized );
        }

        void RefreshLevelStateListeners( )
        {
            _stateChangedListeners.Clear();
            var lslis = GetStateListeners();
            foreach( var li in lslis )
            {
                AddLevelStateListener( li );
            }
        }

        public
        void AddLevelStateListener( ILevelStateListener listener )
        {
            _stateChangedListeners.AddUnique( listener, listener.LevelListenerPriority );
        }

        public
        void RemoveLevelStateListener( ILevelStateListener listener )
        {
            _stateChangedListeners.Remove( listener );
        }

        /// <summary>
        /// Prioritized waiting for a coroutine.
        /// The only reason using this system to make a coroutine wait is because the level calls
        /// its level state change with a coroutine callback, so yield return is not an option.
        /// </summary>
        public
        void WaitFor( IEnumerator<NextUpdate> crtToWaitFor, int priority = 0 )
        {
            _crtsToWaitFor.AddUnique( crtToWaitFor, priority );
        }

        public
        void CancelWaiting( IEnumerator<NextUpdate> crtToWaitFor )
        {
            _crtsToWaitFor.Remove( crtToWaitFor );
        }

        public
        IEnumerator<NextUpdate> LoadCrt( LevelSceneBinding levelSceneBinding, bool forceLoad )
        {
            // A savegame is passed in as the binding's LevelParams. In that case the real params
            // come from the binding stored inside the savegame; otherwise the binding's params are
            // used directly.
            SavegameMetaData = levelSceneBinding.LevelParams as Base.Serialization.SavegameMetaData;
            if( SavegameMetaData == null )
            {
                LevelParams = levelSceneBinding.LevelParams;
            }
            else
            {
                LevelParams = SavegameMetaData.LevelSceneBinding.LevelParams;
            }
            // Listeners react to Loading by queuing coroutines with WaitFor. These do not run
            // until CallWaiters below, after the scenes have loaded.
            SetState( State.Loading );

            // Scenes are reloaded when either the caller or the binding asks for it.
            yield return Timing.Current.Call( _game.SceneLoader.LoadScenesCrt( forceLoad || levelSceneBinding.ForceLoad, SceneNames ), null );
            if( Scenes.Count > 0 )
            {
                // Makes the first listed scene the active one; with no scenes this step is
                // skipped.
                SceneManager.SetActiveScene( SceneManager.GetSceneByName( Scenes[0].SceneName ) );
            }

            // Savegame restore goes into the same queue as the listeners' work, so its place in
            // the run is set by priority.
            WaitFor( LoadSavegameObjects(), -1400 ); //< Before all BeforePlaying
            yield return Timing.Current.Call( CallWaiters(), null );
            OnScenesLoaded();
        }

        /// <summary>
        /// Does nothing for a fresh level. For a savegame it reads the file and hands the stored
        /// objects to the ISavegameProvider. Single requires exactly one entry, which matches the
        /// one LevelSerializedData that GetObjectsToSave writes.
        /// </summary>
        IEnumerator<NextUpdate> LoadSavegameObjects( )
        {
            if( SavegameMetaData != null )
            {
                ISavegameProvider saveProvider = GetComponent<ISavegameProvider>();
                ByRef<IEnumerable<object>> deserialized = new ByRef<IEnumerable<object>>( null );
                yield return Timing.Current.Call( SerializationComponent.ReadSavegame( SavegameMetaData, deserialized ), null );
                LevelSerializedData data = (LevelSerializedData)deserialized.Value.Single();
                saveProvider.SetReadObjects( data.Objects );
            }
        }

        public
        IEnumerator<NextUpdate> WriteSavegame( SavegameMetaData savegame, string fileExt, ByRef<bool> success )
        {
            Debug.Log("SAVE OPERATION:WriteSavegame called for " + savegame.Name);

            //since the Levelscenes have to be updated later for every new level we copy the binding from the LevelDef
            IEnumerable<object> data = GetObjectsToSave();
            // The stored binding records this level's def, scene list and params, which LoadCrt
            // later reads back to recover the params.
            savegame.LevelSceneBinding = new LevelSceneBinding
            {
                LevelDef = LevelDef,
                LevelScenes = Scenes,
                LevelParams = LevelParams
            };            
            yield return Timing.Current.Call( SerializationComponent.WriteSavegame( savegame, data, fileExt, success ), null );
        }

        /// <summary>
        /// Wraps every object the ISavegameProvider returns into one LevelSerializedData, returned
        /// as a one-element sequence.
        /// </summary>
        public
        IEnumerable<object> GetObjectsToSave( )
        {
            var providedObjects = GetComponent<ISavegameProvider>().GetObjectsToWrite();
            var data = new LevelSerializedData()
            {
                Objects = providedObjects.ToList()
            };
            return new[] {data}.Enumerate();
        }

        void OnScenesLoaded( )
        {
            SetState( State.Loaded );
        }

        public
        IEnumerator<NextUpdate> UnloadCrt( )
        {
            if( this == _game.CurrentLevel )
            {
                _game.CurrentLevel = null;
            }
            SetState( State.Unloading );
            // Waiters queued by Unloading listeners finish while the scenes still exist; the
            // scenes are unloaded only afterwards.
            yield return Timing.Current.Call( CallWaiters(), null );
            yield return Timing.Current.Call( _game.SceneLoader.UnloadScenesCrt( SceneNames ), null );
            SetState( State.NotLoaded );
            // Params and savegame data are dropped only after NotLoaded has been announced, so
            // listeners of that state can still read them.
            LevelParams = null;
            SavegameMetaData = null;
        }

        public
        IEnumerator<NextUpdate> SetCurrentCrt( bool become )
        {
            // Becoming current means Playing, and leaving means going back to Loaded. The active
            // scene is switched to Scenes[0] only when becoming current, which needs at least one
            // scene.
            SetState( become ? State.Playing : State.Loaded );
            if( become )
            {
                SceneManager.SetActiveScene( Scenes[0].Scene );
            }
            yield return Timing.Current.Call( CallWaiters(), null );
        }

        void SetState( State state )
        {
            // Requesting the current state again is ignored and notifies no one.
            if( state == CurrentState )
            {
                return;
            }
            if( _inStateTransition )
            {
                _nextState = state;
                return;
            }
            State prev = CurrentState;
            _nextState = CurrentState = state;
            _inStateTransition = true;
            // Listeners are iterated over a copy, so they may add or remove listeners while being
            // notified; null entries are skipped.
            foreach( var listener in _stateChangedListeners.Items.ToList() )
            {
                listener?.OnLevelStateChanged( this, prev, state );
            }
            _inStateTransition = false;
            // Applies a deferred request. Example: a listener hearing Loading calls
            // SetState(Loaded). Every other listener still sees Loading first, then a second round
            // announces Loaded.
            if( _nextState != CurrentState )
            {
                SetState( _nextState );
            }
        }
        IEnumerator<NextUpdate> CallWaiters( )
        {
            // Runs the queued coroutines one after another, each to completion. Count is re-read
            // on every pass, so an entry added at a later index while a waiter runs is still
            // reached before the queue is cleared.
            for( var i = 0; i < _crtsToWaitFor.Count; i++ )
            {
                var crt = _crtsToWaitFor[i];
                yield return Timing.Current.Call( crt, null );
            }
            _crtsToWaitFor.Clear();
        }

        private List<ILevelStateListener> GetStateListeners()
        {
            List<ILevelStateListener> lslis = new List<ILevelStateListener>();
            // Listeners under the game come first, then those under the level; each one's place in
            // the list depends on its LevelListenerPriority.
            lslis.AddRange(_game.GetComponentsInChildren<ILevelStateListener>());
            lslis.AddRange(GetComponentsInChildren<ILevelStateListener>());
            return lslis;
        }

        public void WriteDebugInfo( TextWriter writer, string prefix )
        {
            writer.WriteLine( prefix + "[Level]" );
            writer.WriteLine( prefix + "  Def: " + LevelDef.name );
            writer.WriteLine( prefix + "  CurrentState: " + CurrentState );
            writer.WriteLine( prefix + "  NextState: " + _nextState );
            writer.WriteLine( prefix + "  InStateTransition: " + _inStateTransition );
            writer.WriteLine( prefix + "  Scenes: " + string.Join( ", ", Scenes.Select( s => s.SceneName ) ) );
            writer.WriteLine( prefix + "  AdditionalSceneNames: " + string.Join( ", ", AdditionalSceneNames ) );
            IDebugInfoWriter[] dbgWriters = GetComponents<IDebugInfoWriter>();
            writer.WriteLine( prefix + "  Components: " + dbgWriters.Length );
            // The level is itself one of its own IDebugInfoWriter components, so it is skipped to
            // avoid calling itself without end.
            foreach( IDebugInfoWriter dbgWriter in dbgWriters.Where( c => c != (IDebugInfoWriter)this ) )
            {
                dbgWriter.WriteDebugInfo( writer, prefix + "    " );
            }
        }
    }
}
