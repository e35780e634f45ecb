/*
 * Shows an actor's range as a scaled indicator, raises OnRangeChanged when the range changes and
 * lists the map's sites within that range. OnActorInitialized must run before Range or
 * RangeIndicatorVisible is used, because both rely on the indicator transform it finds; a scan
 * component picks its range component by Type.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    public class GeoRangeComponent : DefineableBehavior, IActorLifecycleListener
    {
        private EarthUnits _range;
        private Transform _rangeIndicator;
        private GameObject _rangeEffect;

        #region Events

        public delegate void GeoRangeChangedHandler(GeoRangeComponent component, EarthUnits prevValue);

        public event GeoRangeChangedHandler OnRangeChanged;

        #endregion
        #region Properties

        public GeoRangeComponentDef RangeDef => this.Def<GeoRangeComponentDef>();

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
                if(_range == value) { return; }
                EarthUnits prevValue = _range;
                _range = value;
                // Scale x and y take the diameter in globe units, and depth is 2 below a diameter
                // of 6 and 5 from 6 up, so a globe range of 2 gives (4, 4, 2) and a range of 4
                // gives (8, 8, 5). Unchanged values return early and skip the event.
                float size = _range.ToGlobe.Value * 2;
                float depth = 1f;
                if (size < 6f)
                {
                    depth = 2f;
                }
                else
                {
                    depth = 5f;
                }
                _rangeIndicator.transform.localScale = new Vector3(size, size, depth);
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
        public IEnumerable<GeoSite> SitesInRange
        {
            get
            {
                // The query runs fresh on each read; IncludeSelf defaults to false, so the last
                // argument is true unless a caller sets it.
                return GeoMap.GetSitesInRange(Actor, Range, true, !IncludeSelf);
            }
        }

        public GeoRangeComponentDef.RangeType Type => RangeDef.Type;

        #endregion
        #region IActorLifecycleListener

        public void OnActorInitialized(ActorComponent actor)
        {
            Actor = (GeoActor)actor;
            _rangeIndicator = transform.Find(RangeDef.RangeTransformPath);
            // When an effect prefab is set, it is instanced under the found transform and replaces
            // that transform as the indicator; either way the indicator starts at zero width.
            if (RangeDef.RangeEffectPrefab != null)
            {
                _rangeEffect = Instantiate(RangeDef.RangeEffectPrefab, _rangeIndicator);
                _rangeIndicator = _rangeEffect.transform;
            }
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
