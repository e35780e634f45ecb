/*
 * Applies the def's status to a damaged target within a damage accumulation. ConditionsMet gates
 * on health damage, a non-equipment receiver, an active actor with a Status component, immunity to
 * both damage types, per-bodypart repeats, and bleed prerequisites. On equipment hits and immunity
 * it records StatusResisted, and for bleed it stores the hit slot in _customSource.
 * ProcessKeywordDataInternal then resolves the receiving actor and fetches or builds its target
 * data. It enforces single application per actor or per bodypart, and passes the rounded keyword
 * value through AddKeywordStatus to the accumulation.
 */
using System.Linq;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.DamageKeywords
{
    public class AddStatusDamageKeywordData : DamageKeyword
    {
        /// <summary>
        /// Starts as Processing and changes only to StatusResisted, on equipment hits or immunity;
        /// other failed conditions leave it untouched.
        /// </summary>
        public Base.Utils.ErrorCode StatusResult = DamageKeywordResultCodes.Processing;

        /// <summary>
        /// Set to the hit ItemSlot when the status is a bleed and forwarded to AddTargetStatus;
        /// otherwise it keeps whatever value it already held.
        /// </summary>
        protected object _customSource;

        public AddStatusDamageKeywordDataDef AddStatusDamageKeywordDataDef => this.Def<AddStatusDamageKeywordDataDef>();

        protected override bool ProcessKeywordDataInternal(ref DamageAccumulation.TargetData data)
        {
            // Conditions run before the null check below, so a null data still fails the
            // health-damage requirement instead of being replaced first.
            if (!this.ConditionsMet(data))
            {
                this.SetResult("Status application condition not met: " + this.Result.Message);
                return false;
            }

            // Because data is passed by ref, the caller receives the generated entry, which is
            // built for the hit receiver rather than its actor.
            if (data == null)
                data = GenerateTargetData();

            IDamageReceiver recvActor = this.GetRecvActor();
            if (recvActor == null)
            {
                this.SetResult(DamageKeywordResultCodes.CantAddStatusNoPredictor);
                return false;
            }

            var targetData = this._accum.GetTargetData(recvActor);
            if (targetData == null)
            {
                targetData = GenerateTargetData(recvActor);
            }

            // Bleed statuses are identified by the slot name of the hit part, so per-bodypart
            // repeats are detected by slot; all other statuses use the hit receiver object.
            object customStatusTarget;
            if (this.AddStatusDamageKeywordDataDef.StatusDef is BleedStatusDef)
            {
                customStatusTarget = data.Target.GetSlotName();
            }
            else
            {
                customStatusTarget = data.Target;
            }

            //for single application there must be no applied statuses at all
            bool isSingleApplyFailed = this.AddStatusDamageKeywordDataDef.SingleApplicationPerActor && targetData.DamageResult.ApplyStatuses != null && targetData.DamageResult.ApplyStatuses.Any(s => s.StatusDef == this.AddStatusDamageKeywordDataDef.StatusDef);
            //for single application on bodypart we need the status applied to the bodypart, or no status applied/predicted with single bodypart setting
            bool isSingleBodypartApplyFailed = !isSingleApplyFailed && this.AddStatusDamageKeywordDataDef.SingleApplicationPerBodypart && targetData.DamageResult.ApplyStatuses != null && targetData.DamageResult.ApplyStatuses.Any(s => s.StatusDef == this.AddStatusDamageKeywordDataDef.StatusDef && s.StatusTarget == customStatusTarget);
            // Either kind of repeat skips the status, and the message reuses the
            // StatusAlreadyProcessed text as its prefix.
            if (isSingleApplyFailed || isSingleBodypartApplyFailed)
            {
                string errorMessage = DamageKeywordResultCodes.StatusAlreadyProcessed.Message + ". " + $"{this.AddStatusDamageKeywordDataDef.StatusDef} has already been processed " +
                                      $"for application to {targetData.Target.GetActor()} on a previous accumulation processing. " +
                                      $"Application for {data.Target} will be skipped. ";
                this.SetResult(errorMessage);
                return false;
            }

            // The keyword value is rounded with Mathf.RoundToInt, which rounds halves to even: 2.5
            // gives 2 and 3.5 gives 4. The target data argument is passed as null.
            return AddKeywordStatus(targetData.Target, null, Mathf.RoundToInt(this._value), customStatusTarget);
        }

        /// <summary>
        /// Virtual hook through which a subclass can change how the status is registered; the base
        /// version forwards the def's status, the custom source and the status target to the
        /// accumulation.
        /// </summary>
        protected virtual bool AddKeywordStatus(IDamageReceiver recv, DamageAccumulation.TargetData data, int value, object customStatusTarget = null)
        {
            return this._accum.AddTargetStatus(recv, this.AddStatusDamageKeywordDataDef.StatusDef, value, data, this._customSource, customStatusTarget);
        }

        protected override DamageAccumulation.TargetData GenerateTargetData()
        {
            // Unlike the stat-modification keyword, this builds the entry for the hit receiver
            // itself.
            return GenerateTargetData(this._recv);
        }

        protected DamageAccumulation.TargetData GenerateTargetData(IDamageReceiver recv)
        {
            // Starts with an empty status list and no stat modifications.
            return new DamageAccumulation.TargetData(recv, this._accum.Source, statuses: new System.Collections.Generic.List<StatusApplication>());
        }

        protected virtual bool ConditionsMet(DamageAccumulation.TargetData data)
        {
            // The health-damage rule is enforced only while the receiver still has health above
            // 1e-05. It then requires data whose HealthDamage exceeds 1e-05; for example, a
            // HealthDamage of 0 fails with NoHealthDamage.
            if (this.AddStatusDamageKeywordDataDef.ApplyOnlyOnHealthDamage && this._recv.GetHealth() > 1e-05f)
            {
                if (data == null || Base.Utils.Maths.Utl.LesserThanOrEqualTo(data.DamageResult.HealthDamage, 0, 1e-05f))
                {
                    this.SetResult(DamageKeywordResultCodes.NoHealthDamage);
                    return false;
                }
            }

            // Hits on equipment never receive statuses and count as resisted.
            if (this._recv is Equipment)
            {
                this.SetResult(string.Format("Equipment hit, status will not be applied. {0}", this._accum.DamageTypeDef));
                this.StatusResult = DamageKeywordResultCodes.StatusResisted;
                return false;
            }

            TacticalActorBase actor = this._recv.GetActor();
            // An inactive actor is rejected the same way as a missing actor or a missing Status
            // component.
            if (actor == null || actor.Status == null || !actor.IsActive)
            {
                this.SetResult(string.Format("Can't add a status without an Actor or a Status component. {0} ", this._recv));
                return false;
            }
            if (actor.IsImmuneTo(this._accum.DamageTypeDef))
            {
                this.SetResult(string.Format("Target actor is immune to the damage type. {0}", this._accum.DamageTypeDef));
                this.StatusResult = DamageKeywordResultCodes.StatusResisted;
                return false;
            }

            if (this.AddStatusDamageKeywordDataDef.DamageTypeDef != null && actor.IsImmuneTo(this.AddStatusDamageKeywordDataDef.DamageTypeDef))
            {
                this.SetResult(string.Format("Target actor is immune to the damage type. {0}", this.AddStatusDamageKeywordDataDef.DamageTypeDef));
                this.StatusResult = DamageKeywordResultCodes.StatusResisted;
                return false;
            }

            // Looks up the accumulation entry for the hit receiver itself, not its actor, and
            // rejects the keyword if that entry already carries this status. The check runs only
            // when target data was supplied.
            if (this.AddStatusDamageKeywordDataDef.SingleApplicationPerBodypart && data != null)
            {
                DamageAccumulation.TargetData existingTargetData = this._accum.GetTargetData(this._recv);

                if (existingTargetData?.DamageResult.ApplyStatuses != null && existingTargetData.DamageResult.ApplyStatuses.Any(s => s.StatusDef == this.AddStatusDamageKeywordDataDef.StatusDef))
                {
                    SetResult(DamageKeywordResultCodes.StatusAlreadyProcessed.Message + ". " +
                              $"{this.AddStatusDamageKeywordDataDef.name} has single application of {this.AddStatusDamageKeywordDataDef.StatusDef} per bodypart " +
                              $"but {this._recv} already has the status applied to it during this accumulation.");
                    return false;
                }
            }

            // Bleeding requires a TacticalActor whose def lists this exact bleed status as its
            // zero-bodypart-health status, and the hit must land on an ItemSlot.
            if (this.AddStatusDamageKeywordDataDef.StatusDef is BleedStatusDef)
            {
                TacticalActor tacticalActor = actor as TacticalActor;
                if (tacticalActor == null || tacticalActor.TacticalActorDef.ZeroBodyPartHealthStatus == null ||
                    !(tacticalActor.TacticalActorDef.ZeroBodyPartHealthStatus is BleedStatusDef) ||
                    tacticalActor.TacticalActorDef.ZeroBodyPartHealthStatus != this.AddStatusDamageKeywordDataDef.StatusDef)
                {
                    SetResult(DamageKeywordResultCodes.BleedingRequiresActor);
                    return false;
                }
                if (!(this._recv is ItemSlot))
                {
                    SetResult(DamageKeywordResultCodes.BleedingRequiresBodypart);
                    return false;
                }
                // The bleeding slot becomes the custom source handed to the accumulation.
                this._customSource = this._recv;
            }
            return true;
        }
    }
}
