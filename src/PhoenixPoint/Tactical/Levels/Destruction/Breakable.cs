/*
 * Breaks a scene object in one step when it is damaged. Hits, spheres and bounds all go through
 * one cached damage receiver, and the ApplyDamage overloads go straight to Explode. Explode
 * disables the object and its registered decorations, marks it broken and runs the destroy
 * callback. It then spawns a replacement prefab, hands the meshes to DebrisChunks with material
 * VFX, or simply removes the renderers, before playing sound, applying an explode effect and
 * requesting a tactical map update. Static helpers score a renderer against the manager's
 * breakable templates and copy the winning template's components; InitHulk uses them to wire hulk
 * parts to a shared callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AK.Wwise;
using Base;
using Base.Audio;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Eventus;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels.Design;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
namespace PhoenixPoint.Tactical.Levels.Destruction
{
	[SerializeType(InheritCustomCreateFrom = typeof(DestructableBase))]
	public class Breakable : DestructableBase
	{
		/// <summary>
		/// The override wins; otherwise the material comes from TacObjectDef. The result is null
		/// when neither is set, and Explode then skips all VFX and sound.
		/// </summary>
		private BreakableMaterialDef MaterialDef
		{
			get
			{
				return this.OverrideMaterialDef ?? this.TacObjectDef?.BreakableMaterial;
			}
		}

		/// <summary>
		/// Reapplies the broken state after loading. Intact objects are left as they are. Broken
		/// ones lose their mesh renderers and go through DisableSelf, with no debris, effects or
		/// audio.
		/// </summary>
		public override void InitializeToSerializedState()
		{
			if (!this._broken)
			{
				return;
			}
			MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				UnityEngine.Object.Destroy(componentsInChildren[i]);
			}
			this.DisableSelf();
		}

		/// <summary>
		/// Scores each template that has a DestructionTemplateMatching. Every token hit in the
		/// upper-cased object name, mesh name or any material name adds its weight, and each of
		/// these counts double. A matching thickness adds one. For example, tokens "X" and "!Y"
		/// against name "A_X", mesh "X_M" and one material "X_Y" give 1 + 1 + (1 - 1) = 2 hits, so
		/// 4 points, plus 1 for thickness, for 5 in all. The first template to reach the top score
		/// keeps it, and the method returns true only when that score is above zero.
		/// </summary>
		public static bool MatchesTemplate(Renderer tested, out GameObject matchingTemplate, bool isHulk = false)
		{
			matchingTemplate = null;
			// Without a manager there are no templates, so the method returns false and leaves the
			// template null.
			if (!DestructablesManager.Instance)
			{
				return false;
			}
			string testedName = tested.name.ToUpperInvariant();
			Material[] sharedMaterials = tested.sharedMaterials;
			string[] materialNames = new string[sharedMaterials.Length];
			for (int i = 0; i < sharedMaterials.Length; i++)
			{
				Material material = sharedMaterials[i];
				if (material)
				{
					materialNames[i] = material.name.ToUpperInvariant();
				}
				else
				{
					// An empty name stands in for a missing material, so it adds no hits from any
					// non-empty token. Scoring still goes on for the other names.
					materialNames[i] = "";
					Debug.LogError(tested + " has some missing materials. Fix the materials array.", tested);
				}
			}
			string meshName;
			Vector3 sz;
			float minEdge;
			float maxEdge;
			ThicknessMatch thickness = DestructionTemplateMatching.GetThicknessAndMeshName(tested, out meshName, out sz, out minEdge, out maxEdge, isHulk);
			meshName = meshName.ToUpperInvariant();
			int bestScore = 0;
			foreach (Breakable breakable in DestructablesManager.Instance.BreakableTemplates)
			{
				DestructionTemplateMatching templateMatching = breakable.GetComponent<DestructionTemplateMatching>();
				if (templateMatching)
				{
					int tokenHits = 0;
					int thicknessScore = 0;
					if (templateMatching.Material != MaterialMatch.Ignored)
					{
						foreach (string token in DestructionTemplateMatching.MaterialTokens[templateMatching.Material])
						{
							string bareToken = token;
							int tokenWeight = 1;
							// A leading '!' marks a negative token: each place it occurs subtracts
							// one instead of adding one. TrimStart drops every leading '!'.
							if (token[0] == '!')
							{
								bareToken = token.TrimStart(new char[]
								{
									'!'
								});
								tokenWeight = -1;
							}
							if (testedName.Contains(bareToken))
							{
								tokenHits += tokenWeight;
							}
							if (meshName.Contains(bareToken))
							{
								tokenHits += tokenWeight;
							}
							// Each material name is checked on its own, so three materials that
							// all contain the token give three hits.
							foreach (string materialName in materialNames)
							{
								if (materialName.Contains(bareToken))
								{
									tokenHits += tokenWeight;
								}
							}
						}
					}
					if (templateMatching.Thickness != ThicknessMatch.Ignored)
					{
						thicknessScore += ((thickness == templateMatching.Thickness) ? 1 : 0);
					}
					// Token hits count twice as much as the thickness match. Negative tokens can
					// push a score to zero or below, which never beats the starting best of zero.
					int score = tokenHits * 2 + thicknessScore;
					if (score > bestScore)
					{
						matchingTemplate = breakable.gameObject;
						bestScore = score;
					}
				}
			}
			return bestScore > 0;
		}

		public static void CheckComponents(LODGroup lg, out bool hasDestructable, out bool hasTacObj, out bool hasValidTacObj, out bool hasBreakable, out bool hasValidBreakable)
		{
			Breakable.CheckComponentsInObject(lg, out hasDestructable, out hasTacObj, out hasValidTacObj, out hasBreakable, out hasValidBreakable);
		}

		public static void CheckComponents(Renderer r, out bool hasDestructable, out bool hasTacObj, out bool hasValidTacObj, out bool hasBreakable, out bool hasValidBreakable)
		{
			Breakable.CheckComponentsInObject(r, out hasDestructable, out hasTacObj, out hasValidTacObj, out hasBreakable, out hasValidBreakable);
		}

		/// <summary>
		/// Reports which destruction components sit on the component's own GameObject, with no
		/// search of children. A TacObjectSetup counts as valid when there is no Breakable or the
		/// Breakable has a TacObjectDef. A Breakable counts as valid when at least one of its three
		/// override defs is set.
		/// </summary>
		private static void CheckComponentsInObject(Component c, out bool hasDestructable, out bool hasTacObj, out bool hasValidTacObj, out bool hasBreakable, out bool hasValidBreakable)
		{
			hasDestructable = c.gameObject.GetComponent<Destructable>();
			TacObjectSetup tacObjectSetup = c.gameObject.GetComponent<TacObjectSetup>();
			Breakable breakable = c.gameObject.GetComponent<Breakable>();
			hasTacObj = tacObjectSetup;
			hasValidTacObj = (tacObjectSetup && (!breakable || breakable.TacObjectDef));
			hasBreakable = breakable;
			if (breakable)
			{
				hasValidBreakable = (breakable.OverrideMaterialDef != null || breakable.OverrideDamagableGameplayDef != null || breakable.OverrideFlammableGameplayDef != null);
				return;
			}
			hasValidBreakable = false;
		}

		/// <summary>
		/// Uses DestroyImmediate, so the removed components are gone as soon as the call returns.
		/// The physics materials of child colliders are cleared even when the Breakable and tags
		/// are kept.
		/// </summary>
		public static void ClearComponents(GameObject go, bool keepBreakable = false, bool keepTags = false)
		{
			TacObjectSetup[] components = go.GetComponents<TacObjectSetup>();
			for (int i = 0; i < components.Length; i++)
			{
				UnityEngine.Object.DestroyImmediate(components[i]);
			}
			if (!keepBreakable)
			{
				Breakable[] breakables = go.GetComponents<Breakable>();
				for (int i = 0; i < breakables.Length; i++)
				{
					UnityEngine.Object.DestroyImmediate(breakables[i]);
				}
			}
			if (!keepTags)
			{
				GameTagComponent[] tagComponents = go.GetComponents<GameTagComponent>();
				for (int i = 0; i < tagComponents.Length; i++)
				{
					UnityEngine.Object.DestroyImmediate(tagComponents[i]);
				}
			}
			foreach (Collider collider in go.GetComponentsInChildren<Collider>())
			{
				collider.material = null;
			}
		}

		/// <summary>
		/// Adds a new GameTagComponent on every call, carrying the template's Tags. A template
		/// without a tag component only logs a warning.
		/// </summary>
		public static void CopyTag(GameObject go, GameObject template)
		{
			GameTagComponent tagComponent = template.GetComponent<Breakable>().GetComponent<GameTagComponent>();
			if (tagComponent)
			{
				go.AddComponent<GameTagComponent>().Tags = tagComponent.Tags;
				return;
			}
			Debug.LogWarning("Breakable: EMT " + template + " has no GameTagComponent.", go);
		}

		/// <summary>
		/// Runs the DebrisChunks fracture check on each mesh renderer under go; this method does
		/// nothing with the results.
		/// </summary>
		public static void ValidateFracture(GameObject go)
		{
			foreach (MeshRenderer renderer in go.GetComponentsInChildren<MeshRenderer>())
			{
				DebrisChunks.IsFitForFracture(renderer);
			}
		}

		/// <summary>
		/// Reuses an existing Breakable or adds one, then copies five def references from the
		/// template. OverrideSpawnGibs and OptionalReplacementPrefab on go keep their own values.
		/// </summary>
		public static void CopyComponents(GameObject go, GameObject template)
		{
			Breakable breakable = go.GetComponent<Breakable>();
			if (breakable == null)
			{
				breakable = go.AddComponent<Breakable>();
			}
			Breakable templateBreakable = template.GetComponent<Breakable>();
			if (templateBreakable)
			{
				breakable.TacObjectDef = templateBreakable.TacObjectDef;
				breakable.OverrideMaterialDef = templateBreakable.OverrideMaterialDef;
				breakable.OverrideDamagableGameplayDef = templateBreakable.OverrideDamagableGameplayDef;
				breakable.OverrideFlammableGameplayDef = templateBreakable.OverrideFlammableGameplayDef;
				breakable.ExplodeEffectDef = templateBreakable.ExplodeEffectDef;
			}
			else
			{
				Debug.LogWarning("Breakable: EMT " + template + " has no Breakable.", go);
			}
			Breakable.CopyTag(go, template);
		}

		/// <summary>
		/// The bounds are not used here, and a repeated renderer is not added twice. Every
		/// registered decoration is hidden and deactivated when this object is disabled.
		/// </summary>
		public override void RegisterNearbyDecor(Renderer r, Bounds testBounds)
		{
			if (!this._nearbyDecors.Contains(r))
			{
				this._nearbyDecors.Add(r);
			}
		}

		/// <summary>
		/// Hides each fader that has a renderer, then disables and destroys it so it stops changing
		/// visibility on the broken object.
		/// </summary>
		private static void DisableFaders(GameObject go)
		{
			foreach (ObstructFader obstructFader in go.GetComponentsInChildren<ObstructFader>())
			{
				if (obstructFader.MyRenderer)
				{
					obstructFader.Show(false);
				}
				obstructFader.enabled = false;
				UnityEngine.Object.Destroy(obstructFader);
			}
		}

		/// <summary>
		/// Shared by Explode, DestroyInstant and load restore. The renderer on this transform is
		/// kept, so the caller can turn it into debris or remove it.
		/// </summary>
		private void DisableSelf()
		{
			// Each decoration loses its faders and renderers and its GameObject is deactivated.
			// Clearing the list afterwards means a second call touches no decoration.
			foreach (Renderer renderer in this._nearbyDecors)
			{
				if (renderer && renderer.gameObject)
				{
					Breakable.DisableFaders(renderer.gameObject);
					Renderer[] decorRenderers = renderer.GetComponentsInChildren<Renderer>();
					for (int i = 0; i < decorRenderers.Length; i++)
					{
						decorRenderers[i].enabled = false;
					}
					foreach (Renderer decorRenderer in decorRenderers)
					{
						UnityEngine.Object.Destroy(decorRenderer);
					}
					renderer.gameObject.SetActive(false);
				}
			}
			this._nearbyDecors.Clear();
			Breakable.DisableFaders(base.gameObject);
			Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
			// More than one renderer means child renderers exist. Only those are destroyed, and
			// the renderer on this transform survives.
			if (1 < renderers.Length)
			{
				Debug.LogWarning("Breakable " + base.name + " has non-decoration child renderers.", this);
				foreach (Renderer childRenderer in renderers)
				{
					if (childRenderer.transform != base.transform)
					{
						UnityEngine.Object.Destroy(childRenderer);
					}
				}
			}
			// With the colliders, the NavMeshLink and this component off, the object no longer
			// blocks movement or takes hits.
			this.DisableColliders();
			NavMeshLink navMeshLink = base.GetComponent<NavMeshLink>();
			if (navMeshLink != null)
			{
				navMeshLink.enabled = false;
			}
			base.enabled = false;
		}

		private void DisableColliders()
		{
			foreach (Collider collider in base.GetComponentsInChildren<Collider>())
			{
				collider.enabled = false;
			}
		}

		private void DisableRenderers()
		{
			foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>())
			{
				renderer.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(renderer);
			}
		}

		/// <summary>
		/// Removes the object with no debris, VFX, sound, explode effect or map update. Setting
		/// _broken makes any later Explode only log.
		/// </summary>
		public void DestroyInstant()
		{
			this.DisableSelf();
			this.DisableRenderers();
			this._broken = true;
			this._onDestroy();
		}

		private void Explode(Vector3 position, float magnitude, bool chainedExplosion)
		{
			// Repeat destruction is ignored, so the callback, effects and map update run at most
			// once through this path.
			if (this._broken)
			{
				Debug.Log("Breakable: " + this + " is getting destroyed more than once.", this);
				return;
			}
			// The bounds are taken before anything is disabled, and they are reused for VFX
			// placement, the structure change and the map update request.
			Bounds bounds = this.GetBounds();
			// An origin within about 0.003 units of the world origin is treated as unset, and the
			// bounds centre is used instead.
			if ((position - Vector3.zero).sqrMagnitude < 1E-05f)
			{
				Debug.LogWarning("Breakable: Object at zero: " + this, this);
				position = bounds.center;
			}
			this.DisableSelf();
			this._broken = true;
			this._onDestroy();
			BreakableMaterialDef materialDef = this.MaterialDef;
			Vector3 center = bounds.center;
			// Debris, VFX and sound happen only while a turn is playing. Otherwise, with no
			// replacement prefab, the renderers are just removed.
			bool turnIsPlaying = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>().TurnIsPlaying;
			// The replacement takes over the parent, position and rotation, but not the scale. Its
			// name gets the "__DMG__" prefix.
			if (this.OptionalReplacementPrefab)
			{
				this.DisableRenderers();
				GameObject replacement = UnityEngine.Object.Instantiate<GameObject>(this.OptionalReplacementPrefab);
				replacement.name = "__DMG__" + base.gameObject.name;
				replacement.transform.parent = base.gameObject.transform.parent;
				replacement.transform.position = base.gameObject.transform.position;
				replacement.transform.rotation = base.gameObject.transform.rotation;
			}
			else if (turnIsPlaying)
			{
				// Renderers on this GameObject come first. An LODGroup object passes its
				// children's renderers instead, and an object with neither gets no debris and logs
				// an error.
				MeshRenderer[] meshRenderers = base.GetComponents<MeshRenderer>();
				if (meshRenderers.Length != 0)
				{
					DebrisChunks.RegisterForDestruction(meshRenderers, position, magnitude);
				}
				else if (base.GetComponent<LODGroup>())
				{
					meshRenderers = base.GetComponentsInChildren<MeshRenderer>();
					DebrisChunks.RegisterForDestruction(meshRenderers, position, magnitude);
				}
				else
				{
					Debug.LogError("Breakable: Breakable without visuals on the same game object detected: " + this, this);
				}
				if (materialDef != null)
				{
					if (materialDef._Effects.Length == 0)
					{
						Debug.LogWarning("Breakable: " + this + " has no VFX.", this);
					}
					else
					{
						// Each material effect is spawned at the bounds centre and parented
						// through MakeChild. All of them are registered together as trash.
						List<Transform> effectTransforms = new List<Transform>();
						foreach (GameObject original in materialDef._Effects)
						{
							GameObject effect = UnityEngine.Object.Instantiate<GameObject>(original);
							effect.transform.position = center;
							DebrisChunks.MakeChild(effect.transform);
							effectTransforms.Add(effect.transform);
						}
						DebrisChunks.RegisterTrash(effectTransforms.ToArray(), 5f, 10f);
					}
				}
			}
			else
			{
				this.DisableRenderers();
			}
			// The breaking event goes through EventusManager with an impact context at this
			// transform. The debris sound runs as a coroutine on the emitter of the spawned audio
			// object, and the coroutine destroys that object at the end.
			if (turnIsPlaying && materialDef != null)
			{
				if (materialDef.BreakingEvent != null)
				{
					TacImpactEventContext context = new TacImpactEventContext(base.gameObject, base.transform, base.transform.position);
					GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(materialDef.BreakingEvent, context);
				}
				if (materialDef.DebrisSound.IsValid())
				{
					GameObject audioObject = UnityEngine.Object.Instantiate<GameObject>(materialDef.AudioTemplate);
					audioObject.transform.position = center;
					audioObject.GetComponent<AkSpatialAudioEmitter>().StartCoroutine(this.PlayAudio(materialDef, audioObject));
				}
			}
			base.OnStructureChange(bounds);
			// The chainedExplosion flag reaches the effect as the target's Param.
			if (this.ExplodeEffectDef != null)
			{
				GameObject go = base.gameObject;
				Vector3 position2 = base.transform.position;
				bool param = chainedExplosion;
				EffectTarget effectTarget = new EffectTarget
				{
					GameObject = go,
					Position = position2,
					Param = param
				};
				Effect.Apply(GameUtl.GameComponent<DefRepository>(), this.ExplodeEffectDef, effectTarget, this);
			}
			GameUtl.LevelOf(base.gameObject).GetComponent<TacticalMap>().RequestMapUpdate(new TacticalMap.MapUpdateRequest(new Bounds?(bounds), "Breakable " + base.name + " exploded."));
		}

		public override void Init()
		{
		}

		/// <summary>
		/// Posts the debris sound, waits 0.4 s, then posts it again with a random gap of 0.1–0.3 s
		/// until DebrisSoundEventsCount posts are done. It waits 5 s more and destroys the object.
		/// With the default of 3, that is posts at 0 s, 0.4 s and about 0.5–0.7 s. A count of 1 or
		/// less still posts once.
		/// </summary>
		private IEnumerator PlayAudio(BreakableMaterialDef materialDef, GameObject soundObject)
		{
			materialDef.DebrisSound.Post(soundObject);
			yield return new WaitForSeconds(0.4f);
			for (int i = 1; i < materialDef.DebrisSoundEventsCount; i++)
			{
				materialDef.DebrisSound.Post(soundObject);
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
			}
			yield return new WaitForSeconds(5f);
			UnityEngine.Object.Destroy(soundObject);
			yield break;
		}

		/// <summary>
		/// The direction and radius overloads both ignore their shape. Force becomes the debris
		/// magnitude, and the explosion is never marked as chained.
		/// </summary>
		public override void ApplyDamage(Vector3 origin, Vector3 direction, float force)
		{
			this.Explode(origin, force, false);
		}

		public override void ApplyDamage(Vector3 origin, float radius, float force)
		{
			this.Explode(origin, force, false);
		}

		/// <summary>
		/// Built once and cached. The "center" child is placed at the bounds centre of the first
		/// child collider, or of the first renderer when there are no colliders. If neither exists,
		/// it keeps the position FindOrCreateTransform gave it. The receiver's handler explodes
		/// with the length of the impact force and passes on the chained flag.
		/// </summary>
		private void CreateDamageReceiverIfNeeded()
		{
			if (this._damageReceiver == null)
			{
				Transform centreTransform = UnityUtil.FindOrCreateTransform(base.gameObject, "center");
				DestructableDamageReceiver.DestroyHandler onImpact = delegate(Vector3 damageOrigin, Vector3 impactForce, CastHit impactHit, bool chainedExplosion)
				{
					this.Explode(damageOrigin, impactForce.magnitude, chainedExplosion);
				};
				Collider childCollider = base.GetComponentInChildren<Collider>();
				if (childCollider)
				{
					centreTransform.position = childCollider.bounds.center;
				}
				else
				{
					Debug.LogWarning("Breakable: There is a breakable with no colliders in it's children: " + this, this);
					Renderer childRenderer = base.GetComponentInChildren<Renderer>();
					if (childRenderer)
					{
						centreTransform.position = childRenderer.bounds.center;
					}
					else
					{
						Debug.LogWarning("Breakable: There is a breakable with no renderer in it's children: " + this, this);
					}
				}
				this._damageReceiver = new DestructableDamageReceiver(this, centreTransform, onImpact);
			}
		}

		public override IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
		{
			this.CreateDamageReceiverIfNeeded();
			return this._damageReceiver;
		}

		/// <summary>
		/// The sphere and bounds are ignored, and the single receiver is yielded. Because these are
		/// iterators, the receiver is only created when enumeration starts.
		/// </summary>
		public override IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
		{
			this.CreateDamageReceiverIfNeeded();
			yield return this._damageReceiver;
			yield break;
		}

		public override IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
		{
			this.CreateDamageReceiverIfNeeded();
			yield return this._damageReceiver;
			yield break;
		}

		/// <summary>
		/// A renderer with no Breakable that matches a template under hulk thickness rules receives
		/// the template's components. Every Breakable found then calls onPartDestroyed when it
		/// breaks and is flagged to ignore serialization. Renderers with no match are left as they
		/// are.
		/// </summary>
		public static void InitHulk(MeshRenderer[] rends, Action onPartDestroyed)
		{
			foreach (MeshRenderer meshRenderer in rends)
			{
				Breakable breakable = meshRenderer.GetComponent<Breakable>();
				GameObject template;
				if (!breakable && Breakable.MatchesTemplate(meshRenderer, out template, true))
				{
					Breakable.CopyComponents(meshRenderer.gameObject, template);
					breakable = meshRenderer.GetComponent<Breakable>();
				}
				if (breakable)
				{
					breakable._onDestroy = onPartDestroyed;
					breakable.IgnoreSerialization = true;
				}
			}
		}

		/// <summary>
		/// When set, this replaces the TacObjectDef material and makes CheckComponents report the
		/// Breakable as valid.
		/// </summary>
		public BreakableMaterialDef OverrideMaterialDef;

		private DestructableDamageReceiver _damageReceiver;

		public NullableBoolStates OverrideSpawnGibs;

		/// <summary>
		/// When set, Explode spawns this in place of the object instead of making debris.
		/// </summary>
		public GameObject OptionalReplacementPrefab;

		public EffectDef ExplodeEffectDef;

		/// <summary>
		/// Decorations to hide together with this object, filled by RegisterNearbyDecor.
		/// </summary>
		private List<Renderer> _nearbyDecors = new List<Renderer>();

		/// <summary>
		/// Starts as a no-op, so Explode and DestroyInstant can call it without a null check.
		/// InitHulk replaces it.
		/// </summary>
		private Action _onDestroy = delegate()
		{
		};

		/// <summary>
		/// Stops Explode from running twice and tells InitializeToSerializedState whether to strip
		/// the object.
		/// </summary>
		[NonSerialized]
		[SerializeMember]
		private bool _broken;
	}
}
