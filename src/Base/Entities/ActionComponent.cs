using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using UnityEngine;

namespace Base.Entities
{
    /// <summary>
    /// Plays an actor's actions. Each channel plays one action at a time and keeps the others
    /// waiting in order; when the playing action ends, the next waiting one starts.
    /// </summary>
    public class ActionComponent : MonoBehaviour
    {
        private readonly Dictionary<ActionChannel, List<PlayingAction>> _channels = new Dictionary<ActionChannel, List<PlayingAction>>();

        private Timing Timing => GetComponent<TimeSource>()?.Timing ?? TimingScheduler.CurrentScheduler?.Timing;

        private List<PlayingAction> Queue(ActionChannel channel)
        {
            if (!_channels.TryGetValue(channel, out List<PlayingAction> queue)) {
                queue = new List<PlayingAction>();
                _channels[channel] = queue;
            }
            return queue;
        }

        /// <summary>
        /// Plays the action on the channel at once: the playing action is cancelled, and with
        /// includingWaiting the waiting ones are dropped too; without, they wait after this one.
        /// </summary>
        public PlayingAction PlayAction(ActionChannel channel, bool includingWaiting, object param, Func<PlayingAction, IEnumerator<NextUpdate>> coroutine, Action<PlayingAction> onStart = null, Action<PlayingAction> onEnd = null)
        {
            var action = new PlayingAction(this, channel, param, coroutine, onStart, onEnd);
            List<PlayingAction> queue = Queue(channel);
            List<PlayingAction> dropped = queue.Take(includingWaiting ? queue.Count : 1).ToList();
            foreach (PlayingAction old in dropped) {
                queue.Remove(old);
            }
            foreach (PlayingAction old in dropped) {
                old.Cancel();
            }
            // An action that a cancelled one's end started (the idle after a move) gives way to this
            // one, which was asked for later.
            foreach (PlayingAction started in queue.Where(a => a.State == PlayState.Playing).ToList()) {
                queue.Remove(started);
                started.Cancel();
            }
            queue.Insert(0, action);
            StartNext(channel);
            return action;
        }

        /// <summary>
        /// Queues the action right after the playing one. A solo action drops the actions that
        /// were waiting on the channel.
        /// </summary>
        public PlayingAction PlayActionAfterCurrent(ActionChannel channel, bool soloAfterCurrent, object param, Func<PlayingAction, IEnumerator<NextUpdate>> coroutine, Action<PlayingAction> onStart = null, Action<PlayingAction> onEnd = null)
        {
            if (soloAfterCurrent) {
                List<PlayingAction> queue = Queue(channel);
                foreach (PlayingAction waiting in queue.Skip(1).ToList()) {
                    queue.Remove(waiting);
                    waiting.Cancel();
                }
            }
            var action = new PlayingAction(this, channel, param, coroutine, onStart, onEnd);
            List<PlayingAction> channelQueue = Queue(channel);
            channelQueue.Insert(Math.Min(1, channelQueue.Count), action);
            StartNext(channel);
            return action;
        }

        public void CancelAction(PlayingAction action)
        {
            if (action == null) {
                return;
            }
            bool wasPlaying = action.State == PlayState.Playing;
            Queue(action.Channel).Remove(action);
            action.Cancel();
            if (wasPlaying) {
                StartNext(action.Channel);
            }
        }

        public void CancelAllActions()
        {
            foreach (List<PlayingAction> queue in _channels.Values) {
                List<PlayingAction> actions = queue.ToList();
                queue.Clear();
                foreach (PlayingAction action in actions) {
                    action.Cancel();
                }
            }
        }

        internal void OnActionEnded(PlayingAction action)
        {
            List<PlayingAction> queue = Queue(action.Channel);
            if (queue.Remove(action)) {
                StartNext(action.Channel);
            }
        }

        private void StartNext(ActionChannel channel)
        {
            List<PlayingAction> queue = Queue(channel);
            if (queue.Count > 0 && queue[0].State == PlayState.NotStarted) {
                queue[0].Start(Timing);
            }
        }
    }
}
