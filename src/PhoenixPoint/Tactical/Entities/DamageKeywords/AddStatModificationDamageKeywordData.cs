/*
 * Adds a stat reduction to a damaged actor as part of a damage accumulation.
 * ProcessKeywordDataInternal first runs ConditionsMet, which needs an actor with a Status
 * component, no immunity to either damage type, and an existing target stat. It then resolves the
 * receiving actor and fetches or builds that actor's target data. It refuses if a modification to
 * the same stat is already recorded there, and otherwise hands the modification built by the def
 * to the accumulation.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    public class AddStatModificationDamageKeywordData : DamageKeyword
    {
        /// <summary>
        /// Assigned by ConditionsMet to the receiver's stat, looked up by the def's TargetStat
        /// name, so it is only meaningful after the conditions have passed.
        /// </summary>
        protected BaseStat _targetStat;
        
        /// <summary>
        /// Forwarded as the custom source to AddTargetStatModification; this class never assigns
        /// it.
        /// </summary>
        protected object _customSource;

        public AddStatModificationDamageKeywordDataDef AddStatModificationDamageKeywordDataDef => this.Def<AddStatModificationDamageKeywordDataDef>();

        protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
        {
            // ConditionsMet has already written its specific reason into Result, so the prefix
            // keeps that reason rather than replacing it.
            if (!ConditionsMet(data))
            {
                this.SetResult("Status application condition not met: " + Result.Message);
                return false;
            }

            IDamageReceiver recvActor = this.GetRecvActor();
            if (recvActor == null)
            {
                SetResult(DamageKeywordResultCodes.CantAddStatModNoPredictor);
                return false;
            }
            
            // Reusing the entry already registered for this actor lets the duplicate check below
            // see modifications from earlier keywords in the same accumulation; a freshly
            // generated entry starts with none.
            DamageAccumulation.TargetData targetData = this._accum.GetTargetData(recvActor);
            
            if (targetData == null)
            {
                targetData = GenerateTargetData(recvActor);
            }

            // Matching is by stat name, so within one accumulation a given stat is lowered at most
            // once per actor and any later attempt fails with an explanatory result.
            if (targetData.DamageResult.StatModifications.Any(s => s.StatName == AddStatModificationDamageKeywordDataDef.TargetStat.ToString()))
            {
                string errorMessage = string.Format("{0} has already been processed for application to {1} on a previous accumulation processing. ",
                                        AddStatModificationDamageKeywordDataDef.TargetStat, targetData.Target.GetActor())
                                        + string.Format("Application for {0} will be skipped. ", data.Target);
                this.SetResult(errorMessage);
                return false;
            }


            // The def negates the keyword value: a _value of 3 becomes an Add modification of -3
            // on the target stat.
            StatModification statModification = AddStatModificationDamageKeywordDataDef.GetStatModification(_value, _accum.Source);
            return this._accum.AddTargetStatModification(targetData.Target, statModification, data, _customSource);
        }

        protected override DamageAccumulation.TargetData GenerateTargetData()
        {
            // Targets the receiver's owning actor, not the hit receiver itself, so hits on
            // different parts of one actor share a single entry.
            return GenerateTargetData(this._recv.GetActor());
        }

        protected DamageAccumulation.TargetData GenerateTargetData(IDamageReceiver recv)
        {
            // Starts with an empty modification list and no status list.
            return new DamageAccumulation.TargetData(recv, this._accum.Source, new List<StatModification>(), statuses: null);
        }

        protected virtual bool ConditionsMet(DamageAccumulation.TargetData data)
        {
            TacticalActorBase actor = this._recv.GetActor();

            if (actor == null || actor.Status == null)
            {
                this.SetResult(string.Format("Can't add a status modification without an Actor or a Status component. {0} ", this._recv));
                return false;
            }
            // First immunity check, against the damage type of the whole accumulation.
            if (actor.IsImmuneTo(this._accum.DamageTypeDef, null))
            {
                this.SetResult(string.Format("Target actor is immune to the damage type. {0}", this._accum.DamageTypeDef));
                return false;
            }

            // The enum name is used as the stat key; a missing stat fails the keyword instead of
            // throwing.
            _targetStat = (BaseStat) actor.Status.GetStat(AddStatModificationDamageKeywordDataDef.TargetStat.ToString());
            if(_targetStat == null)
            {
                this.SetResult(string.Format("{0} not found for {1}", AddStatModificationDamageKeywordDataDef.TargetStat, actor));
                return false;
            }

            // Second, optional immunity check against the def's own damage type; it is skipped
            // when the def leaves that type null.
            if (this.AddStatModificationDamageKeywordDataDef.DamageTypeDef != null && actor.IsImmuneTo(this.AddStatModificationDamageKeywordDataDef.DamageTypeDef))
            {
                this.SetResult(string.Format("Target actor is immune to the damage type. {0}", AddStatModificationDamageKeywordDataDef.DamageTypeDef));
                return false;
            }
            return true;
        }
    }
}
