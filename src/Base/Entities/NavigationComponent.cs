using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Levels;
using UnityEngine;
using Utl = Base.Utils.Maths.Utl;

namespace Base.Entities
{
	[RequireComponent(typeof(ActionComponent))]
	public abstract class NavigationComponent : DefineableBehavior, IActorLifecycleListener
	{
		public PathRequest CurrentPath;
		public float BaseSpeed;
		public float CurrentSpeed;
		public Vector3 Direction = Vector3.zero;

		protected PlayingAction CurrentAction;
		protected Timing _timing;

		public abstract PathRequest CreatePathRequest();

		public NavigationComponentDef NavDef => this.Def<NavigationComponentDef>();

		public Vector3 Speed => Direction * CurrentSpeed;

		// Where to do the navigation in
		public Transform NavigationParent { get; protected set; }

		// The channel the navigation is going to use
		public ActionChannel ActionChannelID { get; protected set; }

		// Cached component
		public ActionComponent ActionComponent { get; protected set; }

		public virtual bool IsNavigating => CurrentAction != null;
		public ActorComponent Actor { get; protected set; }
		public BaseMap Map { get; protected set; }
		public Timing Timing {
			get {
				if (_timing == null) {
					_timing = GetComponent<TimeSource>().Timing;
				}
				return _timing;
			}
		}
		/// <summary>
		/// Uses a tolerance of 0.00001 so that float noise near zero does not count as moving.
		/// </summary>
		public bool IsMoving => !Utl.Equals(CurrentSpeed, 0f, 0.00001f);

		public override void Initialize()
		{
			base.Initialize();
			Map = GameUtl.LevelComponentOf(gameObject).GetComponent<BaseMap>();
			ActionChannelID = ActionChannel.Navigation;
			ActionComponent = GetComponent<ActionComponent>();
			BaseSpeed = NavDef.BaseSpeed;
			CurrentSpeed = 0f;
		}

		public virtual void OnActorInitialized(ActorComponent actor)
		{
			Actor = actor;
		}

		public virtual void OnActorEnteredPlay(ActorComponent actor)
		{
			CurrentPath = CreatePathRequest();
		}

		public virtual void OnActorExitedPlay(ActorComponent actor) {}

		/// <summary>
		/// The path is calculated in world space from the actor's position, then converted into the
		/// navigation parent's local space when a parent is set.
		/// </summary>
		protected virtual void CalculatePath(Vector3 dst)
		{
			CurrentPath.Clear();
			CurrentPath.Src = Actor.Pos;
			CurrentPath.Dst = dst;
			CurrentPath.Calculate();

			if (NavigationParent != null) {
				CurrentPath.Transform(NavigationParent.worldToLocalMatrix);
			}
		}

		public void SetParent(Transform parent)
		{
			// Bail out if we're the same
			if (parent == NavigationParent) {
				return;
			}

			// Create matrix to convert between parents
			Matrix4x4 localMtx = NavigationParent != null ? NavigationParent.localToWorldMatrix : Matrix4x4.identity;
			if (parent != null) {
				localMtx = parent.worldToLocalMatrix * localMtx;
			}

			// Update path
			CurrentPath.Transform(localMtx);

			// Update parent
			NavigationParent = parent;
		}

		protected void SetPosition(Vector3 pos)
		{
			// Path points are stored in parent-local space, so they are converted back to world
			// space before moving the actor.
			if (NavigationParent != null) {
				pos = NavigationParent.localToWorldMatrix.MultiplyPoint(pos);
			}

			Vector3 delta = pos - Actor.Pos;
			// Direction is kept unchanged for very small steps (squared length up to 0.0001) to
			// avoid normalizing near-zero vectors.
			if (delta.sqrMagnitude > 0.0001f) {
				Direction = delta.normalized;
			}
			Actor.SetPosition(pos);
		}

		// This method is useful for different actors to override it and simulate
		// hills and slow downs that happen if the move according the path but
		// with varying speed.
		protected virtual float GetSpeedAlongSegment(int segment, float distance)
		{
			return BaseSpeed;
		}

		#region ACTIONS

		protected virtual IEnumerator<NextUpdate> NavigateRoutine(PlayingAction action)
		{
			// Speed is sampled at the start of each frame's step. For example, at speed 2 with a
			// delta of 0.5, dist advances by 1 along the path. The last step can overshoot Length,
			// which ends the loop.
			float dist = 0.0f;
			while (dist < CurrentPath.Length) {
				yield return NextUpdate.NextFrame;
				int segment = CurrentPath.SegmentAtDistance(dist);
				float segmentStart = CurrentPath.Path[segment].CumulativeDistance;
				float speed = GetSpeedAlongSegment(segment, dist - segmentStart);
				CurrentSpeed = speed;
				dist += speed * Timing.Delta;
				Vector3 pos = CurrentPath.PointAtDistance(dist);
				SetPosition(pos);
			}
		}

		protected virtual void OnNavigateStart(PlayingAction action) { }
		protected virtual void OnNavigateEnd(PlayingAction action)
		{
			// Clearing CurrentAction is what makes IsNavigating false.
			CurrentAction = null;
			CurrentSpeed = 0f;
		}

		/// <summary>
		/// Starts the navigation (the filled path need to be ready to navigate)
		/// </summary>
		protected virtual void StartNavigation()
		{
			CurrentAction = ActionComponent.PlayAction(
				ActionChannelID, 
				true, 
				this,
				NavigateRoutine, 
				OnNavigateStart, 
				OnNavigateEnd
			);
		}

		#endregion ACTIONS

		/// <summary>
		/// Just stop the navigation (stay in the position the navigation is in now)
		/// </summary>
		public virtual void CancelNavigation()
		{
			// CurrentAction may be null when no navigation is running; this is called before every
			// new navigation.
			ActionComponent.CancelAction(CurrentAction);
			CurrentSpeed = 0f;
		}

		/// <summary>
		/// Start navigation to the given destination.
		/// First, it recalculates the path.
		/// If it doesn't fail, the navigation is started.
		/// You can follow the navigation using the IsNavigating property.
		/// </summary>
		public virtual void Navigate(Vector3 dst)
		{
			// Cancel any current navigation
			CancelNavigation();

			// Calculate path
			CalculatePath(dst);

			// Validate path
			if (CurrentPath.Status != PathStatus.Invalid) {
				StartNavigation();
			} else {
				Debug.LogError($"Invalid path for {Actor.name} at {Actor.Pos} for destination {dst}", Actor);
			}
		}

		public IEnumerator<NextUpdate> WaitUntilFinished()
		{
			while (IsNavigating) {
				yield return NextUpdate.NextFrame;
			}
		}

		/// <summary>
		/// Let's the actor face the specified forward vector.
		/// <param name="alignActorToTerrain">
		/// If this flag is set to true, the forward vector will be flattened on the Y axis
		/// , turning it towards the horizon.
		/// </param>
		/// </summary>
		public virtual IEnumerator<NextUpdate> Face(Vector3 forward, bool alignActorToTerrain, bool instant)
		{
			if (alignActorToTerrain) {
				// For example, (1, 2, 0) becomes (1, 0, 0). A straight up or down vector becomes
				// zero and is passed on as is.
				forward.y = 0;
			}
			
			Actor.SetForward(forward);

			yield break;
		}
	}
}
