/*
 * Shows an actor's population range as a scaled indicator on the globe and raises OnRangeChanged
 * when the range changes. OnActorInitialized must run first, because Range and
 * RangeIndicatorVisible both use the indicator transform it finds.
 */
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    public class GeoPopulationRangeComponent : DefineableBehavior, IActorLifecycleListener
    {
        private EarthUnits _range;
        private Transform _rangeIndicator;
        private GameObject _rangeEffect;

        #region Events

        public delegate void GeoPopulationRangeChangedHandler(GeoPopulationRangeComponent component, EarthUnits prevValue);

        public event GeoPopulationRangeChangedHandler OnRangeChanged;

        #endregion

        #region Properties

        public GeoPopulationRangeComponentDef PopulationRangeDef => this.Def<GeoPopulationRangeComponentDef>();

        public GeoActor Actor { get; private set; }

        public bool IncludeSelf { get; set; }

        public EarthUnits Range
        {
            get
            {
                return _range;
            }
            set
            {
                // Setting an equal value neither rescales the indicator nor raises the event.
                if (_range == value) { return; }
                EarthUnits prevValue = _range;
                _range = value;
                // The indicator is scaled to the diameter in globe units with a fixed depth of 2,
                // so a globe range of 1.5 gives a scale of (3, 3, 2). Listeners get the previous
                // value after the new one is in place.
                float size = _range.ToGlobe.Value * 2;
                _rangeIndicator.transform.localScale = new Vector3(size, size, 2);
                OnRangeChanged?.Invoke(this, prevValue);
            }
        }
        public bool RangeIndicatorVisible
        {
            get
            {
                return _rangeIndicator.gameObject.activeInHierarchy;
            }
            set
            {
                if (_rangeIndicator.gameObject.activeInHierarchy != value) { _rangeIndicator.gameObject.SetActive(value); }
            }
        }

        #endregion
        #region IActorLifecycleListener

        public void OnActorInitialized(ActorComponent actor)
        {
            Actor = (GeoActor)actor;
            _rangeIndicator = transform.Find(PopulationRangeDef.PopulationRangeTransformPath);
            // With an effect prefab, an instance is placed under the found transform, and its own
            // transform becomes the indicator that is scaled and shown.
            if (PopulationRangeDef.PopulationRangeEffectPrefab != null)
            {
                _rangeEffect = Instantiate(PopulationRangeDef.PopulationRangeEffectPrefab, _rangeIndicator);
                _rangeIndicator = _rangeEffect.transform;
            }
            // The indicator starts at zero width until a range is set.
            _rangeIndicator.transform.localScale = new Vector3(0, 0, 2);
        }

        public void OnActorEnteredPlay(ActorComponent actor)
        {
        }

        public void OnActorExitedPlay(ActorComponent actor)
        {
        }

        #endregion
    }
}
