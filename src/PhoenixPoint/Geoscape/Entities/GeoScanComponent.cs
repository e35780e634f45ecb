/*
 * Reveals and inspects sites of chosen types that lie within an actor's range, on behalf of the
 * faction that owns the actor, and spins a scanner effect in step with game time.
 * GeoScanComponentDef sets the site types and whether to reveal, inspect or both.
 * OnActorInitialized picks the ActorRange range component and its rotator, InitializationFinished
 * copies the def's site types, and OnActorEnteredPlay subscribes to range, site-state and timing
 * events and runs a first sweep; OnActorExitedPlay removes those subscriptions. Detection runs
 * again when the range changes, when a site's state changes and when detection is re-enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using MirzaBeig.ParticleSystems;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Data definition for GeoScanComponent.
    /// </summary>
    [CreateAssetMenu(fileName = "GeoScanComponentDef", menuName = "Defs/Phoenix/GeoScanComponentDef")]
    public class GeoScanComponentDef : ObjectDef
    {
        public bool InspectSites;
        public List<GeoSiteType> SitesToFind;

        public bool RevealSites = true;
    }

    public class GeoScanComponent : DefineableBehavior, IActorLifecycleListener
    {
        #region Private fields

        private GeoMap _map;
        private GeoActor _actor;
        private Rotator _rotator;
        private Vector3 _rotatorDefaultSpeed = Vector3.zero;

        #endregion

        #region Events

        public event Action<GeoSite> OnSiteRevealed;

        #endregion

        #region Properties

        public GeoScanComponentDef ScanDef => this.Def<GeoScanComponentDef>();

        public GeoFaction Owner => GetFactionOwner();

        public GeoRangeComponent Range { get; private set; }

        /// <summary>
        /// Starts empty and is filled from the def in InitializationFinished; the list itself can
        /// still be extended at runtime.
        /// </summary>
        public List<GeoSiteType> SitesToFind { get; private set; } = new List<GeoSiteType>();

        private bool _detectionEnabled = true;
        public bool DetectionEnabled
        {
            get
            {
                return _detectionEnabled;
            }
            set
            {
                // Any real change triggers a sweep; switching off makes the sweep return at once,
                // while switching on detects whatever is already in range.
                if(_detectionEnabled == value) { return; }
                _detectionEnabled = value;
                DetectSitesInRange();
            }
        }

        #endregion
        #region GeoSiteModulesComponent

        private void OnSiteStateChanged(GeoSite site)
        {
            if (!DetectionEnabled || _actor == null)
            {
                return;
            }
            // Only the changed site is checked, and only when it has a state, is a wanted type and
            // lies in the actor's current range.
            if (site.State != GeoSiteState.None && SitesToFind.Contains(site.Type) && Range.SitesInRange.Contains(site))
            {
                DetectSite(site, Owner);
            }
        }

        public override void InitializationFinished()
        {
            SitesToFind.AddRange(ScanDef.SitesToFind);
            base.InitializationFinished();
        }

        private void OnRangeChanged(GeoRangeComponent component, EarthUnits prevValue)
        {
            DetectSitesInRange();
        }

        private void DetectSitesInRange()
        {
            if (!DetectionEnabled || _actor == null)
            {
                return;
            }
            GeoFaction owner = Owner;
            foreach (GeoSite site in Range.SitesInRange)
            {
                // Sites whose state is None, or that cannot be revealed, are skipped.
                if (site.State != GeoSiteState.None && site.CanBeRevealed && SitesToFind.Contains(site.Type))
                {
                    DetectSite(site, owner);
                }
            }
        }

        private void DetectSite(GeoSite site, GeoFaction owner)
        {
            // Revealing and inspecting are separate steps, and each is skipped once it has been
            // done for the owner.
            if (ScanDef.RevealSites && !site.GetVisible(Owner))
            {
                // PP: Fewer check for faction are done inside SetVisible
                if (site.Type == GeoSiteType.AlienBase)
                {
                    // A palace returns here, which skips the inspection step as well.
                    if (site.GetComponent<GeoAlienBase>()?.IsPalace == true)
                    {
                        return; // PP: Palaces never detectable from site, since those are big buildings with diplomatic immunity.
                    }
                }

                site.SetVisible(owner, true);
                site.GeoLevel.View.OnScannerSiteReveal(site);
                OnSiteRevealed?.Invoke(site);
            }
            if (ScanDef.InspectSites && !site.GetInspected(Owner))
            {
                site.SetInspected(owner, true);
            }
        }

        #endregion
        #region IActorLifecycleListener
        public void OnActorEnteredPlay(ActorComponent actor)
        {
            _actor = (GeoActor)actor;
            _map = _actor.GeoLevel.Map;
            Range.OnRangeChanged += OnRangeChanged;
            _map.SiteStateChanged += OnSiteStateChanged;

            // Every subscription made here must stay matched by an unsubscription in
            // OnActorExitedPlay.
            Timing timing = GameUtl.LevelComponentOf<GeoLevelController>(gameObject).Timing;
            timing.OnPausedEvent += Timing_OnPausedEvent;
            timing.EffectiveScaleChangedEvent += Time_EffectiveScaleChangedEvent;

            if (_rotator != null)
            {
                _rotator.localRotationSpeed = GetScanRotationSpeed(actor.Timing);
            }

            // The first sweep runs after subscribing, so sites already in range are found on
            // entry.
            DetectSitesInRange();
        }

        private GeoFaction GetFactionOwner()
        {
            // Owner is worked out on each read from the actor's type; any other actor type has no
            // owner.
            if(_actor is GeoSite)
            {
                return ((GeoSite)_actor).Owner;
            }
            if (_actor is GeoVehicle)
            {
                return ((GeoVehicle)_actor).Owner;
            }
            if (_actor is GeoScanner)
            {
                return ((GeoScanner)_actor).Owner;
            }
            return null;
        }

        public void OnActorExitedPlay(ActorComponent actor)
        {
            Range.OnRangeChanged -= OnRangeChanged;
            _map.SiteStateChanged -= OnSiteStateChanged;

            Timing timing = GameUtl.LevelComponentOf<GeoLevelController>(gameObject).Timing;
            timing.OnPausedEvent -= Timing_OnPausedEvent;
            timing.EffectiveScaleChangedEvent -= Time_EffectiveScaleChangedEvent;
        }

        public void OnActorInitialized(ActorComponent actor)
        {
            // The first ActorRange component on this object is used; if a rotator sits under it,
            // its editor speed is saved as the base for scaling.
            Range = GetComponents<GeoRangeComponent>().FirstOrDefault(f => f.Type == GeoRangeComponentDef.RangeType.ActorRange);
            _rotator = Range.GetComponentInChildren<Rotator>();
            if (_rotator != null)
            {
                _rotatorDefaultSpeed = _rotator.localRotationSpeed;
            }
        }
        #endregion

        #region Pausing

        /// <summary>
        /// Both timing handlers recompute the same speed and do nothing when there is no rotator.
        /// </summary>
        private void Timing_OnPausedEvent(Timing timing, bool paused)
        {
            if (_rotator == null)
            {
                return;
            }
            _rotator.localRotationSpeed = GetScanRotationSpeed(timing);
        }

        private void Time_EffectiveScaleChangedEvent(Timing timing)
        {
            if (_rotator == null)
            {
                return;
            }
            _rotator.localRotationSpeed = GetScanRotationSpeed(timing);
        }

        private Vector3 GetScanRotationSpeed(Timing timing)
        {
            if (timing.Paused)
            {
                return Vector3.zero;
            }
            // Speed follows the game time scale: paused gives zero, and a saved speed of (0, 0,
            // 120) at scale 10 becomes (0, 0, 1).
            return _rotatorDefaultSpeed * timing.Scale / 1200f;

        }

        #endregion
    }
}
