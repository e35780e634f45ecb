/*
 * Wraps a single occurrence of an event with its data and context. CompleteEvent records the
 * chosen option and applies its outcome reward to the faction. It then re-enables the event in
 * GeoscapeEventSystem or destroys the exploration site that triggered it. Finally it notifies
 * subscribers.
 */
using System;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Events
{
    public class GeoscapeEvent
    {
        public delegate void EventCompletedHandler(GeoscapeEvent ev);

        public GeoscapeEvent(GeoscapeEventData data, GeoscapeEventContext context)
        {
            EventData = data;
            Context = context;
        }

        public string EventID => EventData.EventID;
        public string Flavour => EventData.Flavour;
        public string Leader => EventData.Leader;
        public GeoscapeEventData EventData { get; }
        public GeoscapeEventContext Context { get; }
        public bool IsCompleted { get; private set; }
        public GeoFactionReward ChoiceReward { get; private set; }
        public GeoEventChoice SelectedChoice { get; private set; }

        public event EventCompletedHandler OnEventCompleted;

        public GeoFactionReward CompleteEvent(GeoEventChoice choice, GeoFaction faction)
        {
            // An event can be completed only once. A second call throws before any state changes.
            if (IsCompleted) throw new Exception("Selected invaid choice for event " + EventID);
            // A null choice is allowed and means no option was taken. A non-null choice must
            // belong to this event's Choices list.
            if (choice != null && !EventData.Choices.Contains(choice))
                throw new Exception("Selected invaid choice for event " + EventID);

            SelectedChoice = choice;
            // The event is marked completed before the reward is applied.
            IsCompleted = true;
            if (SelectedChoice != null)
            {
                // The logged index is 1-based, so the first choice logs as 1.
                UnityEngine.Debug.Log(
                    $"Selected choice {EventData.Choices.IndexOf(choice) + 1} for event {EventID}");

                // The reward is generated from the outcome and then applied at once to the
                // faction, the site and the vehicle from the context.
                ChoiceReward = choice.Outcome.GenerateFactionReward(faction, Context, EventID);
                ChoiceReward.Apply(faction, Context.Site, Context.Vehicle);

                if (choice.Outcome.ReEneableEvent)
                    Base.Core.GameUtl.CurrentLevel().GetComponent<GeoscapeEventSystem>()
                        .EnableGeoscapeEvent(EventID);
            }

            //if event is not re enabled and there is a site, destroy site
            if (choice == null || !choice.Outcome.ReEneableEvent)
            {
                // The site is destroyed only when it has no active mission, is an Exploration
                // site, and its EncounterID matches this event. A null choice takes this path too.
                if (Context.Site != null && Context.Site.ActiveMission == null &&
                    Context.Site.Type == Common.Core.GeoSiteType.Exploration && Context.Site.EncounterID == EventID)
                    Context.Site.DestroySite();
            }

            // Subscribers run after the reward and any site removal. They can read SelectedChoice
            // and ChoiceReward.
            OnEventCompleted?.Invoke(this);
            // This is null when the choice was null.
            return ChoiceReward;
        }
    }
}
