/*
 * Queues geoscape log entries and timed events handed in from outside, then turns them into
 * status-bar elements on the next Update, so callers never touch the UI directly. High-priority
 * entries share one reusable text element and put a globe point-of-interest marker on their actor.
 * Low-priority entries each get a new prefab instance, capped in number and removed once their
 * expiry on the GameTiming clock has passed. Timed events become elements under TimedEventRoot
 * that are ticked and hidden when expired, but only while the level is not paused. Update also
 * mirrors the level's paused state onto the pause label.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewStates;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleStatusBarMessages : UIModuleBehavior
    {
        /// <summary>
        /// Cap on low-priority elements shown at once; when a message arrives with the list at this
        /// count, the oldest are destroyed first, so with 3 a fourth message drops the first one.
        /// </summary>
        public int LowPriorityEventsMaxDisplayCount = 3;
        /// <summary>
        /// Added to MessageTimer.Now to set the single high-priority element's ExpiresAt; each new
        /// high-priority message restarts this window.
        /// </summary>
        public float HighPriorityHideSeconds = 15f;
        /// <summary>
        /// Same for each low-priority element: one shown at time T is removed on the first Update
        /// where Now is past T + 3.
        /// </summary>
        public float LowPriorityHideSeconds = 3f;

        [Header("Linkable objects")]
        [LinkableUIAsset]
        public GameObject LowPriorityEventTextPrefab;
        [LinkableUIAsset]
        public GameObject HighPriorityEventsRoot;
        [LinkableUIAsset]
        public StatusBarMessageElementController HighPriorityEventText;
        [LinkableUIAsset]
        public GameObject LowPriorityEventsRoot;
        [LinkableUIAsset]
        public Transform TimedEventRoot;
        public StatusBarTimedMessageElementController TimedEventElementPrefab;
        [LinkableUIAsset]
        public Text GameIsPaused;

        public GeoscapeViewContext Context;

        /// <summary>
        /// Filled by the public Show methods and drained in Update, so messages can arrive at any
        /// point and appear in arrival order on the next frame.
        /// </summary>
        private List<StatusBarMessage> _messagesQueue = new List<StatusBarMessage>();
        private List<StatusBarTimedMessage> _timedMessageQueue = new List<StatusBarTimedMessage>();
        /// <summary>
        /// Live low-priority elements, oldest first; index 0 is what gets evicted when the cap is
        /// reached.
        /// </summary>
        private List<StatusBarMessageElementController> _lowPriorityMessages = new List<StatusBarMessageElementController>();

        /// <summary>
        /// Clock for message expiry; pause state and timed events use Level.Timing instead.
        /// </summary>
        private Timing MessageTimer => Context.Level.GameTiming;

        private void Start()
        {
            TimedEventRoot.gameObject.SetActive(true);
            HighPriorityEventText.SetText(string.Empty);
            CleanLowPriorityEventRoots();
            UIUtil.EnsureActiveComponentsInContainer<StatusBarTimedMessageElementController>(TimedEventRoot, TimedEventElementPrefab);
        }

        private void CleanLowPriorityEventRoots()
        {
            // Unity defers Destroy to the end of the frame, so destroying children while iterating
            // the transform does not disturb the loop; the list is cleared so it holds no dead
            // references.
            foreach (object child in LowPriorityEventsRoot.transform)
            {
                Destroy(((Transform)child).gameObject);
            }
            _lowPriorityMessages.Clear();
        }

        public void ShowEventMessage(GeoscapeLogEntry eventMessage, GeoActor actor = null, AK.Wwise.Event soundEvent = null)
        {
            // Replaces null parameters with an empty array before queueing, so the entry always
            // carries an array when its text is generated later.
            if (eventMessage.Parameters == null)
            {
                eventMessage.Parameters = new LocalizedTextBind[0];
            }
            _messagesQueue.Add(new StatusBarMessage
            {
                Message = eventMessage,
                ChaseActor = actor
            });
        }

        public void ShowTimedEventMessage(GeoscapeTimedEvent message, GeoActor actor)
        {
            _timedMessageQueue.Add(new StatusBarTimedMessage
            {
                ChaseActor = actor,
                TimeStart = message.TimeStart,
                TimeEnd = message.TimeEnd,
                UpdateMessageHandler = message.UpdateTextHandler
            });
        }

        public void ShowPauseGameMessage(bool showMessage)
        {
            GameIsPaused.gameObject.SetActive(showMessage);
        }

        private void DisplayMessage(StatusBarMessage message)
        {
            // High-priority messages overwrite the one shared element instead of stacking.
            if (message.Message.HighPriority)
            {
                HighPriorityEventsRoot.gameObject.SetActive(true);
                ShowHighPriorityEventMessage(message.Message, message.ChaseActor);
                return;
            }
            LowPriorityEventsRoot.gameObject.SetActive(true);

            // Evicts the oldest elements until there is room for one more.
            while (_lowPriorityMessages.Count >= LowPriorityEventsMaxDisplayCount)
            {
                StatusBarMessageElementController toDestroy = _lowPriorityMessages[0];
                _lowPriorityMessages.RemoveAt(0);
                Destroy(toDestroy.gameObject);
            }
            ShowLowPriorityEventMessage(message.Message, message.ChaseActor);
        }

        private void DisplayTimedEventMessage(StatusBarTimedMessage message)
        {
            List<StatusBarTimedMessageElementController> timedElements = new List<StatusBarTimedMessageElementController>();
            // Asks for one more active timed element under TimedEventRoot and collects it into the
            // list.
            UIUtil.EnsureAddActiveComponentsInContainer(TimedEventRoot, TimedEventElementPrefab, 1, timedElements);
            timedElements[0].Init(message);
            timedElements[0].Clicked = FocusActor;
            // Ticks the element once right away so it shows current values before the next Update.
            timedElements[0].UpdateTimer(Context.Level.Timing);
        }

        private void FocusActor(GeoActor actor)
        {
            Context.View.ChaseTarget(actor, false);
        }

        private void ShowHighPriorityEventMessage(GeoscapeLogEntry eventMessage, GeoActor actor)
        {
            // Clears the marker of the actor from the message being replaced, so overwriting never
            // leaves a stale marker behind.
            RemovePointOfInterestMarker(HighPriorityEventText);
            HighPriorityEventText.SetText(eventMessage.GenerateMessage());
            if (actor != null)
            {
                Context.View.Markers.AddMarker(actor, GlobeMarkerType.SitePointOfInterest, 0f);
                Context.Sound.OnPOIFound();
            }
            HighPriorityEventText.ExpiresAt = MessageTimer.Now + HighPriorityHideSeconds;
            // Remembered so that expiry in Update, or the next replacement, can remove this
            // actor's marker.
            HighPriorityEventText.ChaseActor = actor;

            Context.Sound.PlayMessageSoundEvent(eventMessage, null);
        }

        private void RemovePointOfInterestMarker(StatusBarMessageElementController element)
        {
            if (element.ChaseActor != null)
            {
                Context.View.Markers.RemoveMarker(element.ChaseActor, GlobeMarkerType.SitePointOfInterest);
            }
        }

        /// <summary>
        /// Called directly, this neither enforces the display cap nor activates
        /// LowPriorityEventsRoot; DisplayMessage does both first.
        /// </summary>
        public void ShowLowPriorityEventMessage(GeoscapeLogEntry eventMessage, GeoActor chaseActor)
        {
            StatusBarMessageElementController messageElement = Instantiate(LowPriorityEventTextPrefab, LowPriorityEventsRoot.transform).GetComponent<StatusBarMessageElementController>();
            messageElement.SetText(eventMessage.GenerateMessage());
            messageElement.ExpiresAt = MessageTimer.Now + LowPriorityHideSeconds;
            _lowPriorityMessages.Add(messageElement);

            Context.Sound.PlayMessageSoundEvent(eventMessage, null);
        }

        private void Update()
        {
            // Context is a public field set from outside; until it is assigned nothing is drained
            // or updated.
            if (Context == null)
            {
                return;
            }
            if (_messagesQueue.Count > 0)
            {
                foreach (StatusBarMessage message in _messagesQueue)
                {
                    DisplayMessage(message);
                }
                _messagesQueue.Clear();
            }
            if (_timedMessageQueue.Count > 0)
            {
                foreach (StatusBarTimedMessage timedMessage in _timedMessageQueue)
                {
                    DisplayTimedEventMessage(timedMessage);
                }
                _timedMessageQueue.Clear();
            }
            TimeUnit now = MessageTimer.Now;
            for (int i = 0; i < _lowPriorityMessages.Count; i++)
            {
                StatusBarMessageElementController statusBarMessageElementController = _lowPriorityMessages[i];
                if (statusBarMessageElementController.ExpiresAt < now)
                {
                    Destroy(statusBarMessageElementController.gameObject);
                    _lowPriorityMessages.RemoveAt(i);
                    // Steps back so the element shifted into slot i is checked too.
                    i--;
                }
            }
            if (_lowPriorityMessages.Count == 0 && LowPriorityEventsRoot.activeSelf)
            {
                LowPriorityEventsRoot.SetActive(false);
            }
            if (HighPriorityEventsRoot.activeSelf && HighPriorityEventText.ExpiresAt < now)
            {
                RemovePointOfInterestMarker(HighPriorityEventText);
                HighPriorityEventsRoot.SetActive(false);
            }
            ShowPauseGameMessage(Context.Level.Timing.Paused);
            // While paused, timed elements are neither ticked nor hidden, but everything above
            // still runs: queued messages appear and GameTiming-based expiry is still checked.
            if (Context.Level.Timing.Paused)
            {
                return;
            }
            // GetComponentsInChildren skips inactive objects by default, so elements already
            // hidden as expired are no longer ticked.
            foreach (StatusBarTimedMessageElementController statusBarTimedMessageElementController in TimedEventRoot.GetComponentsInChildren<StatusBarTimedMessageElementController>())
            {
                statusBarTimedMessageElementController.UpdateTimer(Context.Level.Timing);
                if (statusBarTimedMessageElementController.Expired)
                {
                    statusBarTimedMessageElementController.gameObject.SetActive(false);
                }
            }
        }
    }
}
