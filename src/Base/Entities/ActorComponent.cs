using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Levels;
using Base.Levels.SceneObjectIds;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using UnityEngine;
using Utl = Base.Utils.Maths.Utl;

namespace Base.Entities
{
	/// <summary>
	/// Actor component for a level: holds abilities instantiated from its definition, owns its own
	/// Timing, and raises ActorMovedEvent for transform changes made through SetTransform.
	/// </summary>
	[SerializeType(InheritCustomSerialization = false)]
	[RequireComponent(typeof(ActionComponent))]
	[SelectionBase]
	public class ActorComponent : DefineableBehavior, TimeSource, ISceneObjectIdTarget
	{
		public static readonly DbgContext CtxActor = new DbgContext(DbgUtil.CtxGeneral, "Actor");

		/// <summary>
		/// Notifies whenever the actor moves to a different position or changes rotation.
		/// Only transform changes through the SetTransform method are registered.
		/// </summary>
		public delegate void ActorMovedHandler(ActorComponent actor, Vector3 prevPos, Quaternion prevRot);

		public event ActorMovedHandler ActorMovedEvent;

		private BaseMap _baseMap;

		private List<Ability> Abilities { get; } = new List<Ability>();

		#region Serialization

		/// <summary>
		/// Contains data necessary to create new instance of actor.
		/// </summary>
		public ActorCreateData ActorCreateData => GetActorCreateData();

		/// <summary>
		/// Is the actor instance spawned (e.g. by spawner component) or it exists
		/// in the scene already (not lazily created).
		/// </summary>
		public virtual bool IsSpawned => Source != null;

		/// <summary>
		/// Saving reads the instance data already attached to the gameObject, or a fresh one from
		/// the definition, and overwrites it with the current state. Loading only attaches the
		/// data; it is applied later in DoEnterPlay.
		/// </summary>
		[SerializeMember]
		public ActorInstanceData SerializationData 
		{ 
			get
			{
				// First check if we have instance data attached to the gameObject (when actor moved, etc.)
				ActorInstanceData instanceData = 
					InstanceDataComponent.GetInstanceData<ActorInstanceData>(gameObject) 
					?? ActorDef.CreateInstanceData();

				// CreateInstanceData can be overridden in derived definitions, so a null result is
				// tolerated and returned unchanged.
				if (instanceData != null) {
					// Record the current state (this will override/add instance data 
					// attached to the gameObject)
					RecordInstanceData(instanceData);
				}
				return instanceData;
			}
			set { RestoreInstanceData(value); }
		} 

		#endregion Serialization

		#region IDefineable and initialization

		/// <summary>
		/// Initialization waits until the game has at least one level, because Initialize looks up
		/// the level of this gameObject.
		/// </summary>
		protected override bool CanInitialize() => GameUtl.GameComponent<Game>().HasAnyLevels;

		public override void Initialize()
		{
			base.Initialize();

			// NOTE: this is important in order to have pathfinding guided by NavCameras collaborating with this actor.
			gameObject.tag = BaseMap.ActorsTag;

			// Repo must be set before InitAbilities, since AddAbility instantiates abilities
			// through it.
			Repo = GameUtl.Game().GetComponent<DefRepository>();

			Timing = new Timing();

			// Set the parent timer only if level already exists. There is a scenario when per-level actors are created
			// and Initialize is called before the level is created.
			var timeSource = GameUtl.LevelOf(gameObject).GetComponent<TimeSource>();
			// When the level has no TimeSource yet, Timing runs without a parent time.
			if (timeSource != null) {
				Timing.ParentTime = timeSource.Timing;
			}

			// Initialize all this actor's abilities.
			InitAbilities();
		}

		public override void InitializationFinished()
		{
			// The Model child is optional; SetModelYOffset does nothing when it is absent.
			_modelTransform = transform.Find("Model");
			foreach (IActorLifecycleListener listener in GetComponentsInChildren<IActorLifecycleListener>()) {
				listener.OnActorInitialized(this);
			}
			base.InitializationFinished();
		}

		private void InitAbilities()
		{
			// Instantiate all of the abilities the actor gets from its definition.
			foreach (AbilityDef abilityDef in ActorDef.Abilities) {
				AddAbility(abilityDef, this);
			}
		}

		#endregion IDefineable and initialization

		#region Play

		/// <summary>
		/// Order matters: prepare first, then apply attached instance data (transform, source,
		/// timing), then enter play and register with the map, then finalize. Moving instance data
		/// after OnEnterPlay would register the actor before it is at its saved position.
		/// </summary>
		public void DoEnterPlay()
		{
			PrepareEnterPlay();
			// Process cloned data (if this actor is cloned this'll apply the config from
			// the clone creator)
			ActorInstanceData instanceData = InstanceDataComponent.GetInstanceData<ActorInstanceData>(gameObject);
			if (instanceData != null) {
				ProcessInstanceData(instanceData);
			}
			OnEnterPlay();
			FinalizeEnterPlay();
		}

		/// <summary>
		/// Initialization that needs to happen before OnEnterPlay call
		/// (usually moving to positions, etc.). This method is executed
		/// BEFORE instance data processing.
		/// </summary>
		protected virtual void PrepareEnterPlay()
		{
		}

		protected virtual void OnEnterPlay()
		{
			Global.ForEach(GetComponentsInChildren<IActorLifecycleListener>(), l => l.OnActorEnteredPlay(this));

			InPlay = true;

			BaseMap.RegisterActor(this);
		}

		/// <summary>
		/// This is executed AFTER instance data processing and OnEnterPlay
		/// (usually activating abilities).
		/// </summary>
		protected virtual void FinalizeEnterPlay()
		{
		}

		/// <summary>
		/// Unregisters before clearing InPlay and notifying listeners, which is the reverse of the
		/// enter order.
		/// </summary>
		public virtual void OnExitPlay()
		{
			BaseMap.UnregisterActor(this);

			InPlay = false;
			Global.ForEach(GetComponentsInChildren<IActorLifecycleListener>(), l => l.OnActorExitedPlay(this));
		}

		#endregion Play

		#region States and Status Effects

		/// <summary>
		/// Add an ability to the actor.
		/// If actor already has this ability from the same source, error log will occur and the method will return the existing instance.
		/// </summary>
		public Ability AddAbility(AbilityDef abilityDef, object source)
		{
			// First check if we already have this ability
			Ability existingInstance = Abilities.FirstOrDefault(x => x.AbilityDef == abilityDef && x.Source == source);
			// Duplicates are matched on both definition and source, so the same definition from
			// two different sources gives two separate abilities.
			if (existingInstance != null) {
				Debug.LogError($"Ability {existingInstance} with the same source is already added to {this}!");
				return existingInstance;
			}

			// Because we're not allowed to add a gameObject to any other gameObject, abilities are represented with a class
			// instead of as a MonoBehaviour.
			Ability ability = Repo.Instantiate<Ability>(abilityDef);

			AddAbility(ability, source);

			return ability;
		}

		/// <summary>
		/// Source and actor are set before AbilityAdded so the ability can use both in that
		/// callback.
		/// </summary>
		public void AddAbility(Ability ability, object source)
		{
			Abilities.Add(ability);

			ability.SetSource(source);
			ability.SetActor(this);

			ability.AbilityAdded();
		}

		/// <summary>
		/// Remove an ability by its def.
		/// </summary>
		public void RemoveAbility(AbilityDef abilityDef)
		{
			// Only the first ability with this definition is removed, whatever its source.
			Ability ability = GetAbilityWithDef<Ability>(abilityDef);
			if (ability != null) {
				RemoveAbility(ability);
			}
		}

		/// <summary>
		/// Remove the ability.
		/// </summary>
		public void RemoveAbility(Ability ability)
		{
			// AbilityRemovingStart runs while the ability is still attached to the actor;
			// AbilityRemoved runs after it has been detached and taken out of the list.
			ability.AbilityRemovingStart();

			ability.SetActor(null);
			Abilities.Remove(ability);

			ability.AbilityRemoved();
		}

		public void RemoveAbilitiesFromSource(object source)
		{
			// ToList takes a snapshot because RemoveAbility changes the Abilities list during the
			// loop.
			foreach (var ability in Abilities.Where(a => a.Source == source).ToList()) {
				RemoveAbility(ability);
			}
		}

		#endregion

		#region Abilities 

		public IEnumerable<T> GetAbilitiesFiltered<T>(Func<Ability, bool> filter = null) where T : Ability
		{
			foreach (var ability in Abilities) {
				var typedAbility = ability as T;
				if (typedAbility != null) {
					if (filter == null || filter(ability)) {
						yield return typedAbility;
					}
				}
			}
		}

		public T GetAbilityFiltered<T>(Func<Ability, bool> filter = null) where T : Ability
		{
			foreach (var ability in Abilities) {
				var typedAbility = ability as T;
				if (typedAbility != null) {
					if (filter == null || filter(ability)) {
						return typedAbility;
					}
				}
			}
			return null;
		}

		public IEnumerable<T> GetAbilities<T>() where T : Ability
		{
			return GetAbilitiesFiltered<T>();
		}

		public IEnumerable<T> GetAbilities<T>(object source) where T : Ability
		{
			return GetAbilitiesFiltered<T>(ab => ab.Source == source);
		}

		/// <summary>
		/// Returns the first ability of a given type.
		/// </summary>
		public T GetAbility<T>() where T : Ability
		{
			return GetAbilityFiltered<T>();
		}

		public T GetAbility<T>(object source) where T : Ability
		{
			return GetAbilityFiltered<T>(ab => ab.Source == source);
		}

		public T GetAbilityWithDef<T>(AbilityDef def) where T : Ability
		{
			return GetAbilityFiltered<T>(ab => ab.AbilityDef == def);
		}

		#endregion Abilities

		/// <summary>
		/// Activates only the first ability of type T; when there is none, it logs an error and
		/// does nothing.
		/// </summary>
		public void ActivateAbility<T>(object param = null) where T : Ability
		{
			T ability = GetAbility<T>();
			if (ability != null) {
				ability.Activate(param);
			} else {
				Debug.LogError(gameObject.name + " misses " + typeof(T).ToString());
			}
		}

		protected virtual float GetValidPositionDelta()
		{
			return 0.00001f;
		}

		#region Actions - Navigation/Combat

		public bool IsOnPosition(Vector3 position, float validPositionDelta = 0f)
		{
			// Any tolerance below 0.00001, including the default of 0, is replaced by the actor's
			// own tolerance from GetValidPositionDelta.
			if (validPositionDelta < 0.00001f) {
				validPositionDelta = GetValidPositionDelta();
			}
			return Utl.Equals(Pos, position, validPositionDelta);
		}

		public void SetPosition(Vector3 position)
		{
			SetTransform(position, Rot);
		}

		public virtual void SetForward(Vector3 forward)
		{
			SetForward(forward, transform.up);
		}

		public virtual void SetForward(Vector3 forward, Vector3 up)
		{
			// A zero up vector would leave LookRotation without a valid up direction, so the
			// current up is used.
			if (up == Vector3.zero) {
				up = transform.up;
			}
			SetRotation(Quaternion.LookRotation(forward, up));
		}

		public void SetRotation(Quaternion rotation)
		{
			SetTransform(Pos, rotation);
		}

		/// <summary>
		/// Set the transform of the actor and raise the event.
		/// </summary>
		public virtual void SetTransform(Vector3 position, Quaternion rotation)
		{
			// The previous values are captured before assignment so that listeners receive where
			// the actor was.
			var prevPosition = transform.position;
			var prevRotation = transform.rotation;

			transform.position = position;
			transform.rotation = rotation;

			// Raise the event
			ActorMovedEvent?.Invoke(this, prevPosition, prevRotation);
		}

		public void SetModelYOffset(float yOffset)
		{
			if (_modelTransform) {
				_modelTransform.localPosition = new Vector3(0f, yOffset, 0f);
			}
		}

		#endregion Acting

		#region SERIALIZATION/DESERIALIZATION

		protected virtual ActorCreateData GetActorCreateData()
		{
			GameObject instance = gameObject;

			var actorCreateData = new ActorCreateData {
				IdInScene = SceneObjectIdsComponent.GetIdInScene(instance, instance.scene),
				Name = instance.name,
				ActorSetDef = IsSpawned ? GetComponent<ComponentSet>().SetDef : null
			};

			// A spawned actor is expected to have no scene id, and a placed actor a valid one.
			// Either mismatch is only logged and the data is still returned.
			if (IsSpawned && actorCreateData.IdInScene.IsValid) {
				Debug.LogError($"Actor {this} is spawned but has valid scene id {actorCreateData.IdInScene}");
			} else if (!IsSpawned && !actorCreateData.IdInScene.IsValid) {
				Debug.LogError($"Actor {this} is placed in the scene but does not have valid scene id");
			}

			return actorCreateData;
		}

		/// <summary>
		/// A set definition means the actor was spawned, so it is instantiated again. Otherwise the
		/// existing scene object is looked up by its id in the active scene. Null is returned, with
		/// an error logged, when neither succeeds.
		/// </summary>
		[SerializeCustomCreate]
		public static ActorComponent CreateActor(SerializedObjectData serObj, ActorCreateData ActorCreateData)
		{
			ActorComponent actor = null;
			if (ActorCreateData.ActorSetDef != null) {
				SerializationComponent context = serObj.Serializer.GetContext<SerializationComponent>();
				actor = context.Repo.Instantiate<ActorComponent>(ActorCreateData.ActorSetDef);
				actor.gameObject.name = ActorCreateData.Name;
				GameUtl.LevelComponentOf(actor.gameObject).GetComponent<BaseMap>().SetActorRootParent(actor);
			} else {
				// NOTE: these ids are saved in this custom create method to avoid cyclic serialization
				// of scene object ids. For example: if we use SceneObjectIdsComponent.CreateSceneObjectId()
				// directly, it would serialize the gameObject property of the SceneObjectIdsComponent which would
				// serialize actor, etc.
				GameObject existingActor = SceneObjectIdsComponent.GetObjectById(ActorCreateData.IdInScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene());
				if (existingActor) {
					actor = existingActor.GetComponent<ActorComponent>();

					if (actor == null) {
						Debug.LogError($"Deserializing: missing ActorComponent for {existingActor.name} (saved name ${ActorCreateData.Name})", existingActor);
					}
				}
			}
			if (actor == null) {
				Debug.LogError($"Deserializing: Actor is null for {ActorCreateData.Name} ({ActorCreateData.ActorSetDef?.name}); IdInScene: {ActorCreateData.IdInScene}", ActorCreateData.ActorSetDef);
			}
			return actor;
		}

		protected virtual void RecordInstanceData(ActorInstanceData instanceData)
		{
			// NOTE: we're always overriding the transform because we don't want objects to jump (usually when camera in fully top-down projection)
			instanceData.OverrideTransform = true;
			instanceData.Pos = Pos;
			instanceData.Rot = Rot;
			instanceData.Source = Source;
			instanceData.TimingData = Timing.RecordInstanceData();
		}

		/// <summary>
		/// NOTE: there must be a protected override instanceData property in all derived actors
		/// to create proper instance data instance.
		/// </summary>
		public virtual void ProcessInstanceData(ActorInstanceData actorInstanceData)
		{
			// Source and timing are applied even when the transform is not overridden.
			if (actorInstanceData.OverrideTransform) {
				SetTransform(actorInstanceData.Pos, actorInstanceData.Rot);
			}

			Source = actorInstanceData.Source;
			// Timing data is skipped when it is null, so the actor keeps its current timing state.
			if (actorInstanceData.TimingData != null) {
				Timing.ProcessInstanceData(actorInstanceData.TimingData);
			}
		}

		protected virtual void RestoreInstanceData(ActorInstanceData instanceData)
		{
			InstanceDataComponent.SetInstanceData(gameObject, instanceData);
		}

		#endregion

		public Timing Timing 
		{ 
			get; 
			private set; 
		}

		public ActorComponentDef ActorDef => this.Def<ActorComponentDef>();

		public object Source { get; set; }
		public DefRepository Repo { get; private set; }
		/// <summary>
		/// Cached on first access; it assumes the actor stays in the same level.
		/// </summary>
		public BaseMap BaseMap => _baseMap ?? (_baseMap = GameUtl.LevelOf(gameObject).GetComponent<BaseMap>());

		private Transform _modelTransform;
		
		public Vector3 Pos => transform.position;
		public Quaternion Rot => transform.rotation;

		public bool InPlay { get; protected set; }
		public virtual bool IsActive => InPlay;
	}
}
