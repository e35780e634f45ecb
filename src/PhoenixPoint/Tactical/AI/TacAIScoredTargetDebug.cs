/*
 * Shows one scored AI option as a colored sprite in the scene and keeps its actor, action, target
 * and score as inspectable fields. Awake adds the sprite renderer that SetScoreColor and SetupData
 * both use, so neither works before Awake has run. SetupData places the marker at the target
 * position and stacks it above other markers under the same parent at that spot.
 */
using System;
using System.Linq;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
    public class TacAIScoredTargetDebug : MonoBehaviour
    {
        public TacticalActorBase Actor;

        public AIActionDef Action;

        public AITargetDebug Target;

        public float Score;

        private SpriteRenderer _spriteRenderer;

        [Serializable]
        public class AITargetDebug
        {
            public EquipmentDef Equipment;

            public TacticalActorBase Actor;

            public Vector3 Pos = Utl.Vector3NaN;

            public Vector3 Direction = Utl.Vector3NaN;

            public float Angle = float.NaN;

            public float PathLength = float.NaN;

            public AITargetDebug(TacAITarget target)
            {
                if (target.Equipment != null)
                {
                    Equipment = target.Equipment.EquipmentDef;
                }
                Actor = target.Actor;
                Pos = target.Pos;
                Direction = target.Direction;
                // Stored in degrees for reading in the inspector. An unset NaN angle stays NaN.
                Angle = target.AngleInRadians * Mathf.Rad2Deg;
                PathLength = target.PathLength;
            }
        }

        private void Awake()
        {
            _spriteRenderer = base.gameObject.AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// The ratio to the best score picks a color between red and green; for example, 3 of 4
        /// gives t = 0.75, mostly green. Color.Lerp clamps t, so scores above maxScore stay green
        /// and negative ones stay red.
        /// </summary>
        public void SetScoreColor(float score, float maxScore)
        {
            float t = score / maxScore;
            _spriteRenderer.color = Color.Lerp(Color.red, Color.green, t);
        }

        public void SetupData(AIScoredTarget aiScoredTarget)
        {
            _spriteRenderer.sprite = GameUtl.GameComponent<DebugComponent>().GetIconForAIActionDef(aiScoredTarget);
            Actor = aiScoredTarget.Actor as TacticalActorBase;
            Action = aiScoredTarget.Action.ActionDef;
            Target = new AITargetDebug(aiScoredTarget.Target as TacAITarget);
            Score = aiScoredTarget.Score;
            // Targets without a valid position are placed at the world origin.
            base.transform.position = Vector3.zero;
            if (!Utl.IsNaN(Target.Pos))
            {
                base.transform.position = Target.Pos;
            }
            // Siblings are sorted by height, since the dot with up is the y value. The last one at
            // the same target position is therefore the topmost, and this marker goes one unit
            // above it. This needs a parent transform.
            TacAIScoredTargetDebug tacAIScoredTargetDebug = (from x in transform.parent.GetComponentsInChildren<TacAIScoredTargetDebug>()
                                                             where x != this
                                                             orderby Vector3.Dot(x.transform.position, Vector3.up)
                                                             select x).LastOrDefault((TacAIScoredTargetDebug x) => x.Target.Pos == Target.Pos);
            if (tacAIScoredTargetDebug != null)
            {
                base.transform.position = tacAIScoredTargetDebug.transform.position + Vector3.up;
            }
        }
    }
}
