/*
 * Holds a partly filled AI target in which NaN vectors and floats and null references mean "not
 * set". Target generators fill it in stages: MergeWith copies only the fields set on another
 * target, so earlier data is combined rather than wiped. ToAbilityTarget then turns the result
 * into the target type that tactical abilities take.
 */
using Base.AI;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
    public class TacAITarget : IAITarget
    {
        public Equipment Equipment;

        public TacticalActorBase Actor;

        public Vector3 Pos = Base.Utils.Maths.Utl.Vector3NaN;

        public Vector3 Direction = Base.Utils.Maths.Utl.Vector3NaN;

        public float AngleInRadians = float.NaN;

        public float PathLength = float.NaN;

        public IMoveAbility MoveAbility;

        public bool IsPosValid
        {
            get
            {
                return !Utl.IsNaN(this.Pos);
            }
        }

        public bool IsDirectionValid
        {
            get
            {
                return !Utl.IsNaN(this.Direction);
            }
        }

        public bool IsAngleInRadiansValid
        {
            get
            {
                return !float.IsNaN(this.AngleInRadians);
            }
        }

        public bool IsPathLengthValid
        {
            get
            {
                return !float.IsNaN(this.PathLength);
            }
        }

        /// <summary>
        /// The new target starts fully unset, so the merge copies every set field. References such
        /// as Actor, Equipment and MoveAbility are shared, not cloned.
        /// </summary>
        public static TacAITarget CreateShallowCopy(TacAITarget other)
        {
            TacAITarget tacAITarget = new TacAITarget();
            tacAITarget.MergeWith(other);
            return tacAITarget;
        }

        /// <summary>
        /// other must be a TacAITarget. Its unset fields leave this target's values alone. For
        /// example, a target holding Pos (1,0,2) merged with one holding only an Actor keeps that
        /// Pos and takes the Actor.
        /// </summary>
        public void MergeWith(IAITarget other)
        {
            TacAITarget tacAITarget = (TacAITarget)other;
            if (tacAITarget.Equipment != null)
            {
                this.Equipment = tacAITarget.Equipment;
            }
            if (tacAITarget.Actor != null)
            {
                this.Actor = tacAITarget.Actor;
            }
            if (tacAITarget.IsPosValid)
            {
                this.Pos = tacAITarget.Pos;
            }
            if (tacAITarget.IsDirectionValid)
            {
                this.Direction = tacAITarget.Direction;
            }
            if (tacAITarget.IsAngleInRadiansValid)
            {
                this.AngleInRadians = tacAITarget.AngleInRadians;
            }
            if (tacAITarget.IsPathLengthValid)
            {
                this.PathLength = tacAITarget.PathLength;
            }
            if (tacAITarget.MoveAbility != null)
            {
                this.MoveAbility = tacAITarget.MoveAbility;
            }
        }

        /// <summary>
        /// An actor plus a position gives an actor target at that grid position. A position alone
        /// gives a location target, and anything else gives an actor target. A valid Direction is
        /// copied in every case.
        /// </summary>
        public TacticalAbilityTarget ToAbilityTarget()
        {
            TacticalAbilityTarget tacticalAbilityTarget;
            if (this.IsPosValid && this.Actor != null)
            {
                tacticalAbilityTarget = new TacticalAbilityTarget(this.Actor, AttackType.Regular)
                {
                    ActorGridPosition = this.Pos
                };
            }
            else if (this.IsPosValid)
            {
                tacticalAbilityTarget = new TacticalAbilityTarget(this.Pos);
            }
            else
            {
                tacticalAbilityTarget = new TacticalAbilityTarget(this.Actor, AttackType.Regular);
            }
            if (this.IsDirectionValid)
            {
                tacticalAbilityTarget.Direction = this.Direction;
            }
            return tacticalAbilityTarget;
        }

        /// <summary>
        /// Uses the actor's name first, then the owner's and equipment def's names, and falls back
        /// to the type name.
        /// </summary>
        public override string ToString()
        {
            if (this.Actor != null)
            {
                return "TacAITarget: " + this.Actor.name;
            }
            if (this.Equipment != null && this.Equipment.TacticalActor != null)
            {
                return string.Concat(new object[]
                {
                    "TacAITarget: ",
                    this.Equipment.TacticalActor.name,
                    "-",
                    this.Equipment.EquipmentDef.name
                });
            }
            return base.ToString();
        }
    }
}
