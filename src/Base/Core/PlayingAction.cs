using System;
using System.Collections.Generic;
using Base.Entities;

namespace Base.Core
{
    /// <summary>
    /// One action played on a channel of an ActionComponent: the coroutine that does the work, the
    /// parameter it was started with, and the callbacks run when it starts and when it ends
    /// (cancelled or completed).
    /// </summary>
    public class PlayingAction
    {
        public ActionComponent ActionComponent { get; }
        public ActionChannel Channel { get; }
        public object Param { get; }
        public Func<PlayingAction, IEnumerator<NextUpdate>> Coroutine { get; }
        public PlayState State { get; private set; } = PlayState.NotStarted;

        private readonly Action<PlayingAction> _onStart;
        private readonly Action<PlayingAction> _onEnd;
        private IUpdateable _updateable;

        public PlayingAction(ActionComponent actionComponent, ActionChannel channel, object param, Func<PlayingAction, IEnumerator<NextUpdate>> coroutine, Action<PlayingAction> onStart, Action<PlayingAction> onEnd)
        {
            ActionComponent = actionComponent;
            Channel = channel;
            Param = param;
            Coroutine = coroutine;
            _onStart = onStart;
            _onEnd = onEnd;
        }

        public bool Ended => State == PlayState.Cancelled || State == PlayState.Completed;

        /// <summary>
        /// The timing the action runs on, set when it starts.
        /// </summary>
        public Timing Timing { get; private set; }

        internal void Start(Timing timing)
        {
            Timing = timing;
            State = PlayState.Playing;
            _onStart?.Invoke(this);
            // The start callback may have cancelled the action.
            if (State != PlayState.Playing) {
                return;
            }
            _updateable = timing.Start(Coroutine(this));
            if (_updateable.Stopped) {
                End(PlayState.Completed);
                return;
            }
            _updateable.OnStop += OnCoroutineStopped;
        }

        private void OnCoroutineStopped(IUpdateable updateable)
        {
            if (State == PlayState.Playing) {
                End(PlayState.Completed);
            }
        }

        internal void Cancel()
        {
            if (Ended) {
                return;
            }
            bool wasPlaying = State == PlayState.Playing;
            State = PlayState.Cancelled;
            if (_updateable != null && !_updateable.Stopped) {
                _updateable.Stop();
            }
            if (wasPlaying) {
                End(PlayState.Cancelled);
            }
        }

        private void End(PlayState state)
        {
            State = state;
            _onEnd?.Invoke(this);
            ActionComponent.OnActionEnded(this);
        }
    }
}
