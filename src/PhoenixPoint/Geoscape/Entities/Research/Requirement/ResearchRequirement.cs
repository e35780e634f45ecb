/*
 * Tracks progress toward one research requirement for a faction and reports when it is reached. A
 * requirement is built with only its def name, may get saved progress through ProcessInstanceData,
 * and then Initialize binds the def and faction and either marks it complete or subscribes the
 * subclass's events. Subclass handlers call UpdateProgress, whose setter checks completion, fires
 * OnCompleted and unsubscribes.
 */
using System;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
	public abstract class ResearchRequirement
	{
		public string ResearchRequirementDefName { get; private set; }

		public ResearchRequirementDef RequirementDef { get; private set; }

		public virtual bool IsAStateRequirement => false;

		public bool IsCounterRequirement => RequirementDef.IsCounterRequirement;

		public event CompleteReqEventHandler OnCompleted;

		public int Progress
		{
			get
			{
				return this._progress;
			}
			protected set
			{
				this._progress = value;
				this.OnProgressChanged();
			}
		}

		public int Total => this.RequirementDef.TotalValue;

		public bool IsCompleted { get; protected set; }

		public event ResearchRequirementEventHandler ProgressChanged;

		/// <summary>
		/// Only the name is kept; RequirementDef stays null until Initialize, and Total reads it.
		/// </summary>
		public ResearchRequirement(ResearchRequirementDef def)
		{
			this.ResearchRequirementDefName = def.name;
		}

		public virtual void Initialize(ResearchRequirementDef def, GeoFaction faction, CompleteReqEventHandler onRequirementComplete, bool subscribeEvents = true)
		{
			this.RequirementDef = def;
			this._faction = faction;
			// ProcessInstanceData must run before this so restored progress is seen; a completed
			// requirement never subscribes or calls OnInitialize.
			if (this._progress >= this.Total)
			{
				this.IsCompleted = true;
			}
			// _initialized keeps a second Initialize from subscribing the handler and events
			// twice.
			if (!this.IsCompleted & subscribeEvents && !this._initialized)
			{
				this.OnCompleted += onRequirementComplete;
				this.SubscribeEvents(faction);
				this._subscribed = true;
				this.OnInitialize(faction);
			}
		}

		protected virtual void OnInitialize(GeoFaction faction)
		{
			this._initialized = true;
			// State requirements check the faction's current state at once instead of waiting for
			// an event.
			if (this.IsAStateRequirement && this.CheckState(faction))
			{
				this.Complete();
			}
		}

		public virtual void Uninitialize(CompleteReqEventHandler onRequirementComplete)
		{
			// Events are unsubscribed here only if completion has not already done so in
			// OnComplete.
			if (!this.IsCompleted && this._subscribed)
			{
				this.UnsubscribeEvents(this._faction);
				this._subscribed = false;
			}
			if (this._initialized)
			{
				this.OnCompleted -= onRequirementComplete;
			}
			this._initialized = false;
		}

		public virtual bool CheckState(GeoFaction faction)
		{
			return this.Progress > this.Total;
		}

		protected virtual void OnProgressChanged()
		{
			if (this.IsCompleted)
			{
				return;
			}
			this.ProgressChanged?.Invoke(this);
			// ProgressChanged fires before the completion check, and once complete, further
			// progress changes raise nothing.
			if (this.Progress >= this.Total)
			{
				this.IsCompleted = true;
				this.OnComplete();
			}
		}

		protected virtual void OnComplete()
		{
			if (Research.AllowDebugging)
			{
				Debug.Log("RESEARCH: * Requirement Completed " + RequirementDef.name + " for " + _faction.Def.name);
			}
			this.OnCompleted?.Invoke(this);
			this.UnsubscribeEvents(this._faction);
		}

		protected abstract void SubscribeEvents(GeoFaction faction);

		protected abstract void UnsubscribeEvents(GeoFaction faction);

		protected void Complete()
		{
			// Adding Total to any non-negative progress reaches it: progress 1 with Total 3
			// becomes 4 and completes.
			UpdateProgress(Total);
		}

		protected void UpdateProgress(int val = 1)
		{
			Progress += val;
		}

		public virtual InstanceData RecordInstanceData()
		{
			return new InstanceData
			{
				ResearchRequirementDefName = ResearchRequirementDefName,
				Progress = _progress
			};
		}

		public virtual void ProcessInstanceData(InstanceData data)
		{
			if (data == null)
			{
				return;
			}
			// Writes the field directly, so no events fire and completion is decided later, in
			// Initialize.
			_progress = data.Progress;
			ResearchRequirementDefName = data.ResearchRequirementDefName;
		}

		[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
		public class InstanceData
		{
			public string ResearchRequirementDefName;
			public int Progress;
		}

		public delegate void CompleteReqEventHandler(ResearchRequirement req);

		public delegate void ResearchRequirementEventHandler(ResearchRequirement requirement);

		protected int _progress;
		protected GeoFaction _faction;

		protected bool _initialized;

		protected bool _subscribed;
	}
}
