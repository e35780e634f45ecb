/*
 * Draws a row of four action-point pips from a 0–1 fraction. Each Set overload stores the value
 * and redraws. The redraw greys pips from the end, fills one pip per whole point and may add one
 * partial pip.
 */
using Base.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;
using UnityEngine.UI;
using UnityTools;
using UnityTools.UI.QuasaTra;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Tactical.View
{
    public class UIActionPoints : MonoBehaviour
    {
        public const int ActionPointsCount = 4;
        /// <summary>
        /// Step size used by GetRoundedAPValue.
        /// </summary>
        private const float _roundingTo = 0.1f;
        public RectTransform Visuals;

        /// <summary>
        /// Fraction of all four pips; kept within 0 to 1 by the _actionPointsValue setter.
        /// </summary>
        [SerializeField] private float _actionPointsNormalizedValue;
        /// <summary>
        /// Pips greyed from the right end. Only the actor overload resets this, so the other
        /// overloads keep the last actor's count.
        /// </summary>
        [SerializeField] private int _disabledActionPoints;
        /// <summary>
        /// Partial pips are drawn only when this is set to Partial; the default Full shows whole
        /// pips only.
        /// </summary>
        [SerializeField] private UIActionPointVisuals.DisplayMode _actionPointsDisplayMode = UIActionPointVisuals.DisplayMode.Full;

        public UIActionPointVisuals[] ActionPoints;

        public bool DisableActionPointGameObject;

        private float _actionPointsValue
        {
            get => _actionPointsNormalizedValue;
            set
            {
                _actionPointsNormalizedValue = UnityEngine.Mathf.Clamp01(value);
            }
        }

        public void ClearVisuals()
        {
            foreach (var actionPoint in ActionPoints)
            {
                actionPoint.Clear(DisableActionPointGameObject);
            }

            Visuals.gameObject.SetActive(false);
        }

        /// <summary>
        /// Scales to 0–4 points and floors to a multiple of 0.1. For example, 0.33 becomes 1.32 and
        /// then 1.3.
        /// </summary>
        public static float GetRoundedAPValue(float apNormalizedValue)
        {
            return Mathf.Floor((apNormalizedValue * ActionPointsCount) / _roundingTo) * _roundingTo;
        }

        /// <summary>
        /// Needs at least four entries in ActionPoints. For example, 0.6 scales to 2.4, which gives
        /// two full pips and a partial pip at index 2 with value 0.4, unless that slot is disabled.
        /// </summary>
        public void VisualizeActionPoints()
        {
            ClearVisuals();
            Visuals.gameObject.SetActive(true);
            
            for (int i = 0; i < _disabledActionPoints; i++)
            {
                ActionPoints[ActionPointsCount - 1 - i].Visualize(UIActionPointVisuals.DisplayMode.Disabled, DisableActionPointGameObject);
            }

            float scaledValue = ActionPointsCount * _actionPointsValue;
            int fullPips;
            for (fullPips = 0; fullPips + 1 <= scaledValue; fullPips++)
            {
                ActionPoints[fullPips].Visualize(UIActionPointVisuals.DisplayMode.Full, DisableActionPointGameObject);
            }

            if (fullPips < ActionPointsCount - _disabledActionPoints && scaledValue - fullPips > 0
                                                               && _actionPointsDisplayMode ==
                                                               UIActionPointVisuals.DisplayMode.Partial)
            {
                ActionPoints[fullPips].Visualize(UIActionPointVisuals.DisplayMode.Partial, DisableActionPointGameObject, scaledValue - fullPips);
            }
        }

        public void SetActionPoints(float actionPointCost)
        {
            _actionPointsValue = actionPointCost;
            VisualizeActionPoints();
        }

        public void SetActionPoints(TacticalAbility ability)
        {
            _actionPointsValue = ability.FractActionPointCost;
            VisualizeActionPoints();
        }
        
        public void SetActionPoints(TacticalActor actor, float actionPointsToDisplay = -1.0f)
        {
            ClearVisuals();
            
            // A negative argument, such as the -1 default, selects the actor's current
            // action-point ratio.
            _actionPointsValue = actionPointsToDisplay >= 0 ?
                actionPointsToDisplay : actor.CharacterStats.ActionPoints.Ratio;

            _disabledActionPoints = 0;
            FatigueStatus fatigueStatus = actor.Status.GetStatus<FatigueStatus>();
            if (fatigueStatus != null)
            {
                // With ReduceActionPointsTo at 0.5 this gives floor(4 × 0.5) = 2 disabled pips;
                // the clamp keeps the count between 0 and 4.
                _disabledActionPoints = Mathf.FloorToInt(ActionPointsCount * (1 - fatigueStatus.FatigueStatusDef.ReduceActionPointsTo));
                _disabledActionPoints = Mathf.Clamp(_disabledActionPoints, 0, ActionPointsCount);
            }
            
            VisualizeActionPoints();
        }
    }
}
