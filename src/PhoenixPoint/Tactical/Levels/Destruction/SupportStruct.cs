/*
 * Finds level pieces left without support after destruction and brings them down, spreading the
 * work over frames. RegisterDamaged queues the bounds of damaged areas. Each Tick first turns up
 * to 16 queued bounds into candidate destructibles near them. It then runs up to 1000 steps of a
 * breadth-first search from the first candidate, through touching renderers within horizontal
 * reach, looking for a grounded piece. A candidate whose search runs out without finding ground is
 * broken or fully destroyed. All state is static and shared across callers, and Reset drops every
 * pending area, candidate and search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Abilities;
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public static class SupportStruct
    {
        public static bool IsRunning
        {
            get
            {
                // Only queued damaged bounds count here; candidates still being searched do not
                // make this true.
                return _damaged.Count > 0;
            }
        }

        /// <summary>
        /// While set, new damage is dropped and Tick does nothing, but work already queued stays
        /// until the flag is cleared or Reset runs.
        /// </summary>
        [ConsoleVariable(Alias = "support_structure_skip", Description = "Disable support queries on destruction.")]
        public static bool SkipQueries = false;

        /// <summary>
        /// Horizontal reach from the candidate's centre. A neighbour further away in the XZ plane
        /// cannot carry support.
        /// </summary>
        private const float MaxSupportDistance = 4.1f;

        private static List<UnityEngine.Bounds> _damaged = new List<UnityEngine.Bounds>();

        /// <summary>
        /// Candidates waiting for a support search. Index 0 is the one being searched now.
        /// </summary>
        private static List<Transform> _testedForSupport = new List<Transform>();
        /// <summary>
        /// Search frontier for the current candidate, taken from the front, which makes the search
        /// breadth-first.
        /// </summary>
        private static List<Transform> _unvisited = new List<Transform>();
        /// <summary>
        /// Pieces already put on the frontier for this candidate, so none is queued twice.
        /// </summary>
        private static HashSet<Transform> _marked = new HashSet<Transform>();
        private static int _numQuerySteps = 0;

        public static void RegisterDamaged(UnityEngine.Bounds b)
        {
            if (!SupportStruct.SkipQueries)
            {
                _damaged.Add(b);
                return;
            }
        }

        public static void Reset()
        {
            _damaged.Clear();
            _unvisited.Clear();
            _marked.Clear();
            _numQuerySteps = 0;
            _testedForSupport.Clear();
        }

        public static void Tick()
        {
            if (SkipQueries)
                return;
            UpdateDamagedList(16);
            UpdateCurrentSupportQuery(1000);
        }

        private static UnityEngine.Bounds GetBounds(Transform t)
        {
            // A destructible reports its own bounds; anything else uses the combined bounds of all
            // its child colliders.
            DestructableBase collider = t.GetComponent<DestructableBase>();
            if (collider)
                return collider.GetBounds();

            UnityEngine.Bounds bounds;
            Boxify.GetBoundsOfColliders(t.GetComponentsInChildren<UnityEngine.Collider>(), out bounds);
            return bounds;
        }

        private static HashSet<Transform> GetRendsFromColliders(UnityEngine.Collider[] clips, Transform ignoredTransform)
        {
            HashSet<Transform> result = new HashSet<Transform>();
            foreach (UnityEngine.Collider c in clips)
            {
                UnityEngine.Renderer r;
                // Yields renderer transforms, not destructibles, so plain static geometry can also
                // appear as a neighbour. The set keeps a renderer hit by several colliders only
                // once.
                if (MapObstructions.GetValidRenderer(c, out r))
                    result.Add(r.transform);
            }

            return result;
        }

        private static HashSet<Transform> GetDestructiblesFromColliders(UnityEngine.Collider[] clips, Transform ignoredTransform)
        {
            HashSet<Transform> result = new HashSet<Transform>();
            foreach (UnityEngine.Collider c in clips)
            {
                DestructableBase dBase;
                // The ignored transform is left out so a piece does not count itself.
                if (DestructableBase.GetFromCollider(c, out dBase) && dBase.transform != ignoredTransform)
                    result.Add(dBase.transform);
            }

            return result;
        }

        private static HashSet<Transform> GetDestructiblesInBounds(UnityEngine.Bounds bounds, Transform ignoredTransform = null)
        {
            // OverlapBox takes half sizes, so passing extents covers exactly the given bounds;
            // trigger colliders are not hit.
            return GetDestructiblesFromColliders(Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, (int)UnityLayers.BlockingAll, QueryTriggerInteraction.Ignore), ignoredTransform);
        }

        private static HashSet<Transform> GetPotentiallyUnsupported(UnityEngine.Bounds bounds)
        {
            // Grows the box by 0.2 on each side so pieces that only touch the damaged area are
            // caught. A box 1 unit wide becomes 1.4.
            bounds.min -= Vector3.one * 0.2f;
            bounds.max += Vector3.one * 0.2f;
            return GetDestructiblesInBounds(bounds);
        }

        private static UnityEngine.Bounds GetNeighbourTestBounds(UnityEngine.Bounds bounds)
        {
            // Size grows by 0.1, which is 0.05 per side, so boxes that only share a face overlap
            // and count as neighbours.
            return new UnityEngine.Bounds(bounds.center, bounds.size + Vector3.one * 0.1f);
        }

        private static HashSet<Transform> GetNeighbours(Transform t)
        {
            UnityEngine.Bounds bounds = SupportStruct.GetBounds(t);
            UnityEngine.Bounds testBounds = SupportStruct.GetNeighbourTestBounds(bounds);

            return GetRendsFromColliders(Physics.OverlapBox(testBounds.center, testBounds.extents, Quaternion.identity, (int)UnityLayers.BlockingAll, QueryTriggerInteraction.Ignore), t);
        }

        private static bool CanSupportNeighbours(Transform t)
        {
            DestructableBase destructableBase = t.GetComponent<DestructableBase>();
            // A piece with no DestructableBase always counts as able to support, and the grounding
            // check below treats it as grounded. Reaching any such plain geometry therefore proves
            // support.
            return !destructableBase || destructableBase.CanSupportNeighbours();
        }

        private static bool IsGrounded(Transform t)
        {
            DestructableBase destructableBase = t.GetComponent<DestructableBase>();
            return !destructableBase || destructableBase.IsGrounded();
        }

        /// <summary>
        /// Ends the current search and drops candidate 0 with it. Every caller runs it only while
        /// the candidate list is not empty.
        /// </summary>
        private static void ResetQuery()
        {
            _marked.Clear();
            _unvisited.Clear();
            _testedForSupport.RemoveAt(0);
            _numQuerySteps = 0;
        }

        private static void UpdateCurrentSupportQuery(int numIterations = 1)
        {
            // Each step handles one frontier entry. The loop stops early once no candidates
            // remain.
            for (int i = 0; i < numIterations; i++)
            {
                if (!StepSupportQuery())
                    break;
                _numQuerySteps++;
            }
        }

        private static bool IsInSupportRange(UnityEngine.Bounds neighbourBounds, UnityEngine.Bounds testedBounds)
        {
            // Height is ignored. An offset of (2, 5, 2) gives 8 < 16.81 and is in range, while (3,
            // 0, 3) gives 18 and is out.
            UnityEngine.Vector3 d = neighbourBounds.center - testedBounds.center;
            d.y = 0;
            return d.sqrMagnitude < MaxSupportDistance * MaxSupportDistance;
        }

        private static bool StepSupportQuery()
        {
            if (_testedForSupport.Count == 0)
                return false;

            Transform currentTransform;
            while (true)
            {
                currentTransform = _testedForSupport[0];
                // Candidates that are inactive or grounded themselves are dropped with no search.
                if (currentTransform.gameObject.activeInHierarchy && !IsGrounded(currentTransform))
                    break;
                ResetQuery();
                if (_testedForSupport.Count == 0)
                    return false;
            }

            // An empty frontier means a new search, so the candidate seeds it.
            if (_unvisited.Count == 0)
            {
                _marked.Add(currentTransform);
                _unvisited.Add(currentTransform);
            }

            // Range is measured from the candidate and not from the piece being expanded, so the
            // search never spreads more than 4.1 units sideways from it.
            UnityEngine.Bounds currentTestedBounds = GetBounds(currentTransform);

            Transform queriedTransform = _unvisited[0];
            // An inactive frontier entry adds no neighbours but is still removed below.
            if (queriedTransform.gameObject.activeInHierarchy)
            {
                foreach (Transform neighbourTransform in GetNeighbours(queriedTransform))
                {
                    UnityEngine.Bounds neighbourBounds = GetBounds(neighbourTransform);

                    if (!_marked.Contains(neighbourTransform) && IsInSupportRange(neighbourBounds, currentTestedBounds))
                    {
                        // Pieces that cannot support are neither expanded nor able to ground the
                        // candidate, so support never passes through them.
                        if (CanSupportNeighbours(neighbourTransform))
                        {
                            if (IsGrounded(neighbourTransform))
                            {
                                // One grounded support is enough: the candidate stands, and it is
                                // dropped with no damage.
                                ResetQuery();
                                return true;
                            }
                            else
                            {
                                _marked.Add(neighbourTransform);
                                _unvisited.Add(neighbourTransform);
                            }
                        }
                    }
                }
            }

            _unvisited.RemoveAt(0);
            // The frontier ran out without reaching ground, so the candidate is unsupported.
            if (_unvisited.Count == 0)
            {
                Breakable breakable = currentTransform.GetComponent<Breakable>();
                if (breakable)
                {
                    // A breakable piece takes force 100 in a 0.5 radius at its centre; otherwise a
                    // destructable is fully destroyed. A candidate with neither is only dropped.
                    breakable.ApplyDamage(currentTestedBounds.center, 0.5f, 100f);
                }
                else
                {
                    Destructable destructable = currentTransform.GetComponent<Destructable>();
                    
                    if (destructable)
                        destructable.FullDestroy();
                }

                ResetQuery();
            }

            return true;
        }

        private static void UpdateDamagedList(int maxToCheck = 1)
        {
            if (_damaged.Count == 0)
                return;

            // Takes the newest entries from the end. With 20 queued and a limit of 16, indices 19
            // down to 4 run now and 0 to 3 wait for the next tick. Removing from the end keeps the
            // lower indices valid during the loop.
            int firstIndex = Mathf.Max(0, _damaged.Count - maxToCheck);
            for (int i = _damaged.Count - 1; i >= firstIndex; i--)
            {
                UnityEngine.Bounds targetBounds = _damaged[i];
                HashSet<Transform> potentiallyUnsupported = GetPotentiallyUnsupported(targetBounds);
                if (potentiallyUnsupported.Count > 0)
                    foreach (Transform potentialT in potentiallyUnsupported)
                        if (!_testedForSupport.Contains(potentialT))
                            _testedForSupport.Add(potentialT);

                _damaged.RemoveAt(i);
            }

            // Every actor is told after each batch, even when no candidate was found.
            TacticalActorBase[] actors = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().Map.GetActors<TacticalActorBase>().ToArray();
            for (int i = actors.Length - 1; i >= 0; i--)
                actors[i].OnSupportStructChanged();
        }
    }
}
