/*
 * A navmesh path request for tactical actors. Calculate either builds the path from
 * NavigationSettings.OverridePath and postprocesses it directly, or defers to the base navmesh
 * search. PostprocessPath lets the configured path processors consume the raw path segment by
 * segment, filling a list of PathPointInfo entries. Those entries then replace the path contents,
 * with cumulative distances interpolated from the raw nodes. Consumers read animation and facing
 * per point by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using UnityEngine;
using Dbg = Base.Utils.Dbg;

namespace PhoenixPoint.Tactical.Levels
{
    public class PathPointInfo
    {
		public Vector3 Facing = Utl.Vector3NaN;
		public Vector3 Normal = Vector3.zero;
		public string[] Triggers = new string[0];
		public AnimationClip Animation;
		public Vector3 Position;
		public float VerticalOffset;
		public PathIntParam[] IntParams = new PathIntParam[0];
		public PathFloatParam[] FloatParams = new PathFloatParam[0];
		public float AnimSpeed = -1f;
		/// <summary>
		/// Stays -1 until a processor sets it to the raw path segment this point came from;
		/// GetPathNodes indexes the raw path with it.
		/// </summary>
		public int OriginalSegmentIndex = -1;
		public StopReason ValidInterruptMask;
		public bool DoSteering;
		public bool SkipFacingLerp;
		public bool SkipPosLerp;
		public bool RefreshIKTarget;

		public bool KeepPrevAnim;
		public bool IgnoreCurrentAnim;

		public bool ShouldWaitForAnimation()
		{
			// Waits when a clip is set, or when the current animation should not be ignored.
			return this.Animation != null || !this.IgnoreCurrentAnim;
		}

		public void Print()
		{
			// A null IntParams is logged and replaced with an empty array before printing.
			if (this.IntParams == null)
			{
				Dbg.Diag.LogError(string.Format("IntParams is null for {0}", this), null);
				this.IntParams = new PathIntParam[0];
			}
			string msg = string.Join(Environment.NewLine, new string[]
			{
				((this.Animation != null) ? this.Animation : null) + " position: " + this.Position,
				"Facing: " + this.Facing,
				"Can Interrupt: " + this.ValidInterruptMask,
				"Integers: " + this.IntParams.Length,
				"Floats: " + this.FloatParams.Length,
				"DoSteering: " + this.DoSteering,
				"SkipFacingLerp: " + this.SkipFacingLerp,
				"SkipPosLerp: " + this.SkipPosLerp
			});
			foreach (PathFloatParam floatParam in this.FloatParams)
			{
				msg = string.Join(Environment.NewLine, new string[]
				{
					msg,
					"  >" + floatParam.Name + ": " + floatParam.Value
				});
			}
			foreach (PathIntParam intParam in this.IntParams)
			{
				msg = string.Join(Environment.NewLine, new string[]
				{
					msg,
					"  >" + intParam.Name + ": " + intParam.Value
				});
			}
			foreach (string trigger in this.Triggers)
			{
				msg = string.Join(Environment.NewLine, new string[]
				{
					msg,
					"  > Trigger " + trigger
				});
			}
			Dbg.Diag.LogMessage(msg, null);
		}
	}

    public class TacticalPathRequest : NavMeshPathRequest
    {
		/// <summary>
		/// Chains to the area/map constructor, which applies the default navigation settings.
		/// </summary>
		internal TacticalPathRequest(TacticalActorBase actor) : this(actor.NavigationComponent.NavAreas, actor.Map)
		{
			this.Actor = actor;
		}

		internal TacticalPathRequest(NavAreas areas, TacticalMap map) : base(areas, map)
		{
			this.NavigationSettings = NavigationSettings.Defaults;
		}

		public override NavObstacle Obstacle
		{
			get
			{
				TacticalActorBase actor = this.Actor;
				// With no actor there is no obstacle to exclude.
				if (actor == null)
				{
					return null;
				}
				return actor.NavigationComponent.NavObstacle;
			}
		}

		public List<TacticalPathProcessor> PathProcessors
		{
			get
			{
				return this.NavigationSettings.PathProcessors;
			}
		}

		public override bool NavMeshPostProcessPath
		{
			get
			{
				return this.NavigationSettings.NavMeshPostProcess;
			}
		}

		public AnimationClip GetAnimationForSegment(int segment)
		{
			return this.PointInfos[segment].Animation;
		}

		public override void Calculate()
		{
			// An override path is marked Complete at once; its nodes carry only positions.
			if (this.NavigationSettings.OverridePath != null)
			{
				this.Status = PathStatus.Complete;
				IEnumerable<NavMeshPathNode> path = from p in this.NavigationSettings.OverridePath
				select new NavMeshPathNode
				{
					Position = p
				};
				this.SetContents(path);
				this.PostprocessPath();
				return;
			}
			base.Calculate();
		}

		protected override void PostprocessPath()
		{
			// Cleared on every pass so repeated postprocessing starts fresh. When postprocessing
			// is disabled, the method returns here and the raw path contents are left as they are.
			this._pointInfos.Clear();
			if (!this.NavigationSettings.PathRequestPostProcess)
			{
				return;
			}
			base.PostprocessPath();
			if (this.Actor && this.Actor.Animator != null)
            {
				// i is the raw segment index. The first processor that returns true claims the
				// segment and must advance i by ref. The loop stops with an error if no processor
				// claims a segment or if i fails to move forward.
				for (int i = 0; i < this.Path.Count;)
				{
					int prevI = i;
					bool foundFittingProcessors = false;
					foreach (TacticalPathProcessor pathProcessor in this.PathProcessors)
					{
						foundFittingProcessors = pathProcessor.Process(this, ref i);
						if (foundFittingProcessors)
						{
							break;
						}
					}
					if (!foundFittingProcessors)
					{
						Dbg.Diag.LogError("Processors do not process path?", null);
						break;
					}
					if (i <= prevI)
					{
						Dbg.Diag.LogError("Endless loop in the path processors. Did you forget to increment the 'segment' ref var?", null);
						break;
					}
				}
            } else
			{
				Dbg.Diag.LogMessage("TacticalPathRequest misses Actor and/or Animator", null);
				// Without an actor and animator, only the sprint processor handles the path.
				TacticalPathProcessor sprintPathProcessor = PathProcessors.Find((TacticalPathProcessor p) => p is SprintPathProcessor);
				int i = 0;
				while (i < this.Path.Count)
				{
					sprintPathProcessor.Process(this, ref i);
				}
			}
			
			// The raw path is replaced by nodes built from the point infos.
			List<NavMeshPathNode> path = GetPathNodes(this._pointInfos, this.Path).ToList<NavMeshPathNode>();
			this.SetContents(path);
		}

		/// <summary>
		/// Groups consecutive point infos that share an OriginalSegmentIndex into runs, and spreads
		/// each run over its raw segment's cumulative distance by arc length. The run length
		/// includes the step to the next run's first point. For example, points at 0, 1 and 3 with
		/// the next run at 4 give a length of 4 and fractions 0, 0.25 and 0.75, which map raw
		/// distances 10..18 to 10, 12 and 16.
		/// </summary>
		private static IEnumerable<NavMeshPathNode> GetPathNodes(List<PathPointInfo> pointInfos, List<PathNode> path)
		{
			int segmentStart = 0;
			while (segmentStart < pointInfos.Count)
			{
				int segmentEnd = segmentStart + 1;
				int fromSegmentIndex = pointInfos[segmentStart].OriginalSegmentIndex;
				float sectionsDist = 0f;
				while (segmentEnd < pointInfos.Count)
				{
					sectionsDist += (pointInfos[segmentEnd].Position - pointInfos[segmentEnd - 1].Position).magnitude;
					if (fromSegmentIndex != pointInfos[segmentEnd].OriginalSegmentIndex)
					{
						break;
					}
					segmentEnd++;
				}
				NavMeshPathNode segStart = (NavMeshPathNode)path[fromSegmentIndex];
				float segEndDistance = segStart.CumulativeDistance;
				// On the final raw node there is no next node, so every point in the run gets the
				// start's cumulative distance.
				if (pointInfos[segmentStart].OriginalSegmentIndex + 1 < path.Count)
				{
					NavMeshPathNode segEnd = (NavMeshPathNode)path[fromSegmentIndex + 1];
					segEndDistance = segEnd.CumulativeDistance;
				}
				float currentDist = 0f;
				for (int i = segmentStart; i < segmentEnd; i++)
				{
					if (i > segmentStart)
					{
						currentDist += (pointInfos[i].Position - pointInfos[i - 1].Position).magnitude;
					}
					
					// A zero-length run gives every point fraction 0.
					float fraction = (sectionsDist > 1E-05f) ? (currentDist / sectionsDist) : 0f;
					float cumDistance = Mathf.LerpUnclamped(segStart.CumulativeDistance, segEndDistance, fraction);
					yield return new NavMeshPathNode
					{
						Position = pointInfos[i].Position,
						CumulativeDistance = cumDistance,
						NavLink = segStart.NavLink
					};
				}
				// Runs never overlap, because the next run starts where this one stopped.
				segmentStart = segmentEnd;
			}
			yield break;
		}

		public void AddPathPointInfo(PathPointInfo pointInfo)
		{
			this._pointInfos.Add(pointInfo);
		}

		public void AddPathPointInfos(IEnumerable<PathPointInfo> pointInfos)
		{
			this._pointInfos.AddRange(pointInfos);
		}

		public Vector3 GetFacing(int segment)
		{
			return this.PointInfos[segment].Facing;
		}

		public void PrintPath()
		{
			Dbg.Diag.LogMessage("num nodes in path: "+ this.Path.Count, null);
			Dbg.Diag.LogMessage("num infos: " + this.PointInfos.Count, null);
			foreach (PathPointInfo info in this.PointInfos)
			{
				info.Print();
			}
		}

		public List<PathPointInfo> PointInfos
		{
			get
			{
				return this._pointInfos;
			}
		}

		private List<PathPointInfo> _pointInfos = new List<PathPointInfo>();
		public TacticalActorBase Actor;
        public NavigationSettings NavigationSettings;
    }
}
