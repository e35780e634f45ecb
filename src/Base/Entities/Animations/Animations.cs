/*
 * Routes Unity animation events to named handlers. Clip events carry a string of the form
 * name;param;param, and AnimEventReceiver dispatches each one by name to the handlers registered
 * with AddEvent. AnimEventForwarder passes events from child objects up to the nearest receiver.
 * AnimEventQueue and WaitForEvent build on those registrations to collect events or to let
 * coroutines wait for one, timing out against the receiver's Timing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.Utils;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

namespace Base.Entities.Animations;

public class AnimEventForwarder : MonoBehaviour
{
    private void Awake()
    {
        if (GetComponent<AnimEventReceiver>())
        {
            Debug.LogError("There is AnimEventReceiver next to AnimEventForwarder at \"" +
                           UnityUtil.GetFindPath(null, transform) + "\". This is not allowed.", this);
        }
    }

    public void OnAnimEvent(AnimationEvent animEvent)
    {
        // GetComponentInParent checks this object first, then walks up the hierarchy; the first
        // receiver found handles the event.
        AnimEventReceiver receiver = GetComponentInParent<AnimEventReceiver>();
        if (receiver == null)
        {
            Debug.LogError(name + " it trying to forward anim event " + animEvent.stringParameter +
                           ", but couldn't find a receiver.", this);
            return;
        }

        receiver.OnAnimEvent(animEvent);
    }
}

/// <summary>
/// Records each event of one name from construction until Dispose, so events fired before a wait
/// starts are kept; wrap it in using to unregister the handler.
/// </summary>
public class AnimEventQueue : IDisposable
{
    private readonly AnimEventReceiver _receiver;

    private readonly string _eventName;
    private readonly Action<AnimationEvent> _eventAction;

    public readonly List<AnimationEvent> Events = new List<AnimationEvent>();


    public AnimEventQueue(string eventName, AnimEventReceiver receiver)
    {
        _receiver = receiver;
        _eventName = eventName;
        _eventAction = animEvent => Events.Add(animEvent);
        _receiver.AddEvent(_eventName, _eventAction);
    }

    public void Dispose()
    {
        _receiver.RemoveEvent(_eventName, _eventAction);
    }

    /// <summary>
    /// Yields each frame until an event is queued or the timeout passes on the receiver's Timing; a
    /// timeout of 0 or less waits indefinitely, and a timeout only logs, leaving HasEvent false.
    /// </summary>
    public IEnumerator<NextUpdate> WaitEventPresent(float timeout = 10f)
    {
        Timer timer = timeout > 0 ? new Timer(_receiver.Timing, timeout) : null;
        while (!this.HasEvent && (timer == null || !timer.IsElapsed))
        {
            yield return NextUpdate.NextFrame;
        }

        if (!this.HasEvent)
        {
            Debug.LogError(
                $"AnimEventReceiver.WaitForEvent timeout expired for event OnAnimEvent({this._eventName}), the event is likely missing from the animator. Current animation: {this._receiver.GetCurrentClip()?.name}, speed {this._receiver.Animator.speed}. Context: \"{UnityUtil.GetFindPath(null, _receiver.transform)}\"",
                _receiver);
        }
    }

    public bool HasEvent => Events.Count > 0;

    /// <summary>
    /// Removes and returns the oldest event; on an empty queue the list indexer throws.
    /// </summary>
    public AnimationEvent PopEvent()
    {
        AnimationEvent item = Events[0];
        Events.RemoveAt(0);
        return item;
    }
}

public class AnimEventReceiver : DefineableBehavior
{
    /// <summary>
    /// Spaces are rejected inside event parameters, while semicolons separate the event name from
    /// its parameters.
    /// </summary>
    private static readonly char[] _splitChars = { ' ' };
    private static readonly char[] _parameterSplitChars = { ';' };
    private readonly MultiDictionary<string, Action<AnimationEvent>> _events = new MultiDictionary<string, Action<AnimationEvent>>();
    /// <summary>
    /// Reused buffer that holds a snapshot of the handlers for the current event.
    /// </summary>
    private readonly List<Action<AnimationEvent>> _toCall = new List<Action<AnimationEvent>>();
    private Timing _timing;
    private Animator _animator;

    public AnimEventReceiverDef ReceiverDef => this.Def<AnimEventReceiverDef>();

    /// <summary>
    /// Resolved from the nearest TimeSource in the parents on first use, then cached.
    /// </summary>
    public Timing Timing => _timing ?? (_timing = GetComponentInParent<TimeSource>().Timing);

    public Animator Animator => _animator != null ? _animator : (_animator = GetComponent<Animator>());

    /// <summary>
    /// Example: "Hit;Left;2" gives ["Left", "2"] here and "Hit" from GetEventName; a string without
    /// a semicolon yields no parameters.
    /// </summary>
    public static string[] GetEventStringParams(AnimationEvent animEvent)
    {
        string eventStringParam = animEvent.stringParameter.Trim();
        string[] stringSplit = eventStringParam.Split(_parameterSplitChars).Skip(1).ToArray();
        return stringSplit;
    }

    public static string GetEventName(AnimationEvent animEvent)
    {
        string eventStringParam = animEvent.stringParameter.Trim();
        string eventName = eventStringParam.Split(_parameterSplitChars).First();
        return eventName;
    }

    public void OnAnimEvent(AnimationEvent animEvent)
    {
        if (string.IsNullOrWhiteSpace(animEvent.stringParameter))
        {
            string clipName = GetCurrentClip()?.name;
            if (this.Animator.IsInTransition(0))
            {
                clipName += " or " + GetNextClip().name;
            }

            Debug.LogError("OnAnimEvent callback received with no event name for " + clipName + ", check your animator", gameObject);
            return;
        }

        // Only inner spaces matter because the parameter is trimmed first; the error names the
        // current clip, plus the next one during a transition.
        if (animEvent.stringParameter.Trim().ContainsSubset(_splitChars))
        {
            if (this.Animator.GetCurrentAnimatorClipInfo(0).Length == 0)
            {
                Debug.LogError("No clip info found?! Check the source animation clip (wrong fbx?)", gameObject);
                return;
            }

            string clipName = GetCurrentClip()?.name;
            if (this.Animator.IsInTransition(0))
            {
                clipName += " or " + GetNextClip().name;
            }

            Debug.LogError("The event '" + animEvent.stringParameter + "' in clip '" + clipName + "' contains whitespaces", gameObject);
            return;
        }

        string eventName = GetEventName(animEvent);
        // Handlers are copied before being called, so a handler may remove itself or others, as
        // DoOnceOn does, without changing the collection being iterated; the buffer is cleared
        // afterwards.
        _toCall.AddRange(_events.GetList(eventName));
        foreach (Action<AnimationEvent> handler in _toCall)
        {
            handler.Invoke(animEvent);
        }
        _toCall.Clear();
    }

    public void AddEvent(string eventName, Action<AnimationEvent> handler)
    {
        _events.Add(eventName, handler);
    }

    public void RemoveEvent(string eventName, Action<AnimationEvent> handler)
    {
        _events.Remove(eventName, handler);
    }

    /// <summary>
    /// Registers a temporary handler that ends the wait, yields once per frame until the event
    /// arrives or the timeout elapses, then unregisters it; a timeout of 0 or less disables the
    /// timer.
    /// </summary>
    public IEnumerator<NextUpdate> WaitForEvent(string eventName, float timeout = 10f)
    {
        bool waiting = true;
        Timer timer = timeout > 0 ? new Timer(Timing, timeout) : null;
        Action<AnimationEvent> waitAction = animEvent => waiting = false;

        AddEvent(eventName, waitAction);

        while (waiting && timer?.IsElapsed != true)
        {
            yield return NextUpdate.NextFrame;
        }

        RemoveEvent(eventName, waitAction);
        if (timer?.IsElapsed == true)
        {
            string clipName = GetCurrentClip()?.name;
            Debug.LogError($"{name} WaitForEvent timeout expired for event OnAnimEvent({eventName}), in current animation {clipName}, speed {Animator.speed}. The event is likely missing from the animator.",
                this);
        }
    }

    /// <summary>
    /// The handler runs on the next matching event only: the wrapper unregisters itself before
    /// calling it, which works because the variable is declared as null first, so the lambda can
    /// refer to it.
    /// </summary>
    public void DoOnceOn(string eventName, Action<AnimationEvent> handler)
    {
        Action<AnimationEvent> waitAction = null;
        waitAction = eventParams =>
        {
            RemoveEvent(eventName, waitAction);
            handler(eventParams);
        };
        AddEvent(eventName, waitAction);
    }

    public AnimationClip GetCurrentClip()
    {
        // Reads layer 0; with no clip playing, FirstOrDefault yields a default info whose clip is
        // null.
        return this.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0).FirstOrDefault().clip;
    }

    public AnimationClip GetNextClip()
    {
        return this.GetComponent<Animator>().GetNextAnimatorClipInfo(0).FirstOrDefault().clip;
    }
}

[CreateAssetMenu(fileName = "AnimEventReceiverDef", menuName = "Defs/Entities/Animations/AnimEventReceiver")]
public class AnimEventReceiverDef : ObjectDef
{
}
