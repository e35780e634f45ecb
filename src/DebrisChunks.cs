/*
 * Turns registered mesh renderers into physics debris in batches. RegisterForDestruction queues
 * renderers and merges nearby blast points into explosions. A Tick fractures the queued renderers
 * into kinematic chunks under a shared root, and the next Tick makes those chunks dynamic and
 * applies the queued explosions. Chunks and registered trash get a random lifetime and are
 * recycled or destroyed when it runs out or when their list is over a cap. Tick also bakes dead
 * animated actors into static meshes once their animator is off and no rigidbody is moving. All
 * state is static, and Tick warns if it is called twice in one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public static class DebrisChunks
{
	/// <summary>
	/// Debris lifetime entry; UpdateLifes subtracts the frame time from TimeLeft on every Tick.
	/// </summary>
	public class Life
	{
		public float TimeLeft;
		public Transform Transform;
	}

	/// <summary>
	/// A queued blast that a later Tick applies through Explode once the chunks it should push are
	/// dynamic.
	/// </summary>
	private class Explosion
	{
		public Vector3 Center;
		public float Power;
		public float Radius;
	}

	/// <summary>
	/// An actor waiting to be baked; Age is the seconds waited, and OnPlace receives the finished
	/// hulk transform.
	/// </summary>
	private class Hulker
	{
		public float Age;
		public Transform Transform;
		public Transform Parent;
		public Action<Transform> OnPlace;
	}

	/// <summary>
	/// Explode only overlaps this layer, and MoveToDefaultLayer puts every fractured chunk on it so
	/// the blasts can reach them.
	/// </summary>
	private static int DefaultLayer = LayerMask.NameToLayer("Default");
	private static Transform _root;
	/// <summary>
	/// Renderers queued since the last Tick; TryFractureAndDestroy empties it on every run.
	/// </summary>
	private static List<MeshRenderer> _doomed = new List<MeshRenderer>();
	private static List<Life> _chunkLifes = new List<Life>();
	private static List<Life> _trashLifes = new List<Life>();
	private static List<Explosion> _explosions = new List<Explosion>();
	private static List<Hulker> _doomedForHulk = new List<Hulker>();
	/// <summary>
	/// Non-null means chunks from the last fracture are still kinematic and the queued explosions
	/// have not been applied yet.
	/// </summary>
	private static Transform[] _newChunks;
	private static float _timeOfLastExplosion;
	private static float _timeOfLastTick;

	public static bool HasUnbakedHulks => _doomedForHulk.Count > 0;
	/// <summary>
	/// Counts queued renderers and unreleased chunks as well as timed chunks.
	/// </summary>
	public static bool HasLiveChunks => _doomed.Count > 0 || _newChunks != null || _chunkLifes.Count > 0;

	public static void Tick(out int numLiveChunks, out float timeSinceLastExplosion, int maxToFracture = 64,
		float debrisMinLife = 5, float debrisMaxLife = 10)
	{
		// Chunks must be non-kinematic before Explode runs, because AddExplosionForce has no
		// effect on kinematic bodies.
		if (_newChunks != null)
		{
			DisableKinematic(_newChunks);

			foreach (var e in _explosions)
			{
				Explode(e.Center, e.Power, e.Radius);
			}

			_explosions.Clear();
			_newChunks = null;
		}

		// remove any collected renderers that were destroyed or disabled
		for (var i = _doomed.Count - 1; i >= 0; i--)
		{
			var r = _doomed[i];
			if (r == null || !r.enabled)
				_doomed.RemoveAt(i);
		}

		// The union of all queued bounds; its largest side is the explosion size. For example,
		// renderers spanning x 0..10 and z 0..4 give a size of 10.
		var bounds = new Bounds();

		if (_doomed.Count > 0)
		{
			bounds = _doomed[0].bounds;
			for (var i = 1; i < _doomed.Count; i++)
			{
				bounds.Encapsulate(_doomed[i].bounds);
			}

			Debug.Log("DebrisChunks: max objects to fracture: " + maxToFracture + " num doomed: " + _doomed.Count);
			TryFractureAndDestroy(_doomed, bounds, out _newChunks, _chunkLifes, maxToFracture, debrisMinLife,
				debrisMaxLife);
		}

		// Chunk lives are capped at 60 and trash at 100, and entries at an index at or past the
		// cap are killed at once.
		UpdateLifes(_chunkLifes, 60);

		//trash lifes don't return chunks
		UpdateLifes(_trashLifes, 100, true);

		if (_timeOfLastTick == Time.time)
		{
			Debug.LogWarning("DebrisChunks: Tick() called multiple times in the same frame.");
		}

		_timeOfLastTick = Time.time;
		// Before any explosion has been registered, _timeOfLastExplosion is 0, so this equals
		// Time.time.
		timeSinceLastExplosion = Time.time - _timeOfLastExplosion;
		numLiveChunks = _chunkLifes.Count;

		UpdateHulks();
	}

	public static float GetTimeOfLastTick()
	{
		return _timeOfLastTick;
	}

	public static void RegisterForDestruction(MeshRenderer[] mrs, Vector3 explosionCenter, float explosionForce)
	{
		foreach (var mr in mrs)
		{
			RegisterForDestruction(mr, explosionCenter, explosionForce);
		}
	}

	public static void MakeChild(Transform t)
	{
		t.parent = GetRoot();
	}

	/// <summary>
	/// Renderers already under the debris root are chunks and are refused, as are those without a
	/// mesh filter, a mesh or a readable mesh. Of the rest, only renderers that cast shadows or
	/// have a Collider on the same object qualify.
	/// </summary>
	public static bool IsFitForFracture(MeshRenderer mr)
	{
		if (mr.transform.parent == GetRoot())
		{
			return false;
		}

		var mf = mr.GetComponent<MeshFilter>();
		if (!mf)
		{
			Debug.LogWarning(
				"DebrisChunks: There is a mesh renderer with no mesh filter: " + mr, mr);
			return false;
		}

		if (!mf.sharedMesh)
		{
			Debug.LogWarning(
				"DebrisChunks: There is a mesh renderer with no mesh: " + mr, mr);
			return false;
		}

		if (!mf.sharedMesh.isReadable)
		{
			Debug.LogWarning(
				"DebrisChunks: There is a mesh that was exploding but is not readable: " + mr, mr);
			return false;
		}

		return mr.shadowCastingMode != ShadowCastingMode.Off ||
		       mr.gameObject.GetComponent<Collider>();
	}

	/// <summary>
	/// A fit renderer is lifted, its colliders are disabled and it is queued. An unfit one is
	/// deactivated and its renderer destroyed right away.
	/// </summary>
	public static void RegisterForDestruction(MeshRenderer mr, Vector3 explosionCenter, float explosionForce)
	{
		if (IsFitForFracture(mr))
		{
			CorrectLift(mr);

			bool hasOwner = false;

			// A blast joins the first explosion whose centre is within radius/√2 of it. With a
			// radius of 4, the squared threshold is 8, so centres up to about 2.83 apart merge.
			// The merged centre is the midpoint, and the radius and power only grow.
			foreach (var e in _explosions)
			{
				float rsq = e.Radius * e.Radius;
				if ((e.Center - explosionCenter).sqrMagnitude < rsq / 2)
				{
					//add it to this explosion
					float distFarthest = (mr.bounds.center - e.Center).magnitude;
					e.Center = (e.Center + explosionCenter) / 2;
					e.Radius = Mathf.Max(e.Radius, distFarthest);
					e.Power = Mathf.Max(e.Power, explosionForce);
					hasOwner = true;
					break;
				}
			}

			if (!hasOwner)
			{
				// The radius reaches one unit past the renderer's centre and is at least 1. A
				// renderer 3 units away gives a radius of 4.
				float rad = Mathf.Max(1, (mr.bounds.center - explosionCenter).magnitude + 1);
				_timeOfLastExplosion = Time.time;
				_explosions.Add(new Explosion
				{
					Center = explosionCenter,
					Power = explosionForce,
					Radius = rad
				});
			}

			DisableColliders(mr);
			_doomed.Add(mr);
		}
		else
		{
			DestroyRendAndColliders(mr);
		}
	}

	/// <summary>
	/// Trash is destroyed without recycling when its time runs out.
	/// </summary>
	public static void RegisterTrash(Transform[] trash, float debrisMinLife = 5, float debrisMaxLife = 10)
	{
		AddLifes(trash, _trashLifes, debrisMinLife, debrisMaxLife);
	}

	public static void RegisterForHulk(Transform t, Transform parent, Action<Transform> onPlace = null)
	{
		Debug.Log("DebrisChunks: Added for hulk " + t, t);
		// A null callback is replaced by a no-op so UpdateHulks can call OnPlace without a check.
		onPlace = onPlace ?? (b => { });
		var h = new Hulker
		{
			Transform = t,
			Parent = parent,
			OnPlace = onPlace
		};
		_doomedForHulk.Add(h);
	}

	/// <summary>
	/// Clones 50 chunks, cycling through comps with modulo, and gives each one ten box colliders.
	/// It parents them all under the root and then hands every one to Fracture.RecycleChunk.
	/// Entries with no renderer or mesh filter are skipped but still use up one of the 50
	/// iterations.
	/// </summary>
	public static void WarmCaches(Component[] comps)
	{
		if (comps.Length == 0)
		{
			Debug.LogWarning("DebrisChunks: No visuals to fracture.");
			return;
		}

		var chunks = new List<Transform>();

		for (var i = 0; i < 50; i++)
		{
			var gfxToDestroy = comps[i % comps.Length].GetComponent<Renderer>();
			if (!gfxToDestroy)
				continue;
			var meshFilter = gfxToDestroy.GetComponent<MeshFilter>();
			if (!meshFilter)
				continue;

			var chunk = Fracture.CloneIntoChunk(meshFilter, 0, out _);
			for (var j = 0; j < 10; j++)
			{
				var b = Boxify.CreateVoxColliderBox(Vector3Int.zero, Vector3Int.zero, 0.2f);
				Boxify.ReparentVoxCollider(chunk, b);
			}

			MakeChild(chunk);
			chunks.Add(chunk);
		}

		foreach (var t in chunks)
		{
			Fracture.RecycleChunk(t);
		}


		var qualityLevel = QualitySettings.GetQualityLevel();
		Debug.Log("DebrisChunks: Warm caches. Quality set to " + qualityLevel + ": " +
		          QualitySettings.names[qualityLevel]);
	}

	/// <summary>
	/// The root is looked up by name first and only created if none exists. Unity's
	/// destroyed-object check makes this run again if the root was destroyed.
	/// </summary>
	private static Transform GetRoot()
	{
		if (!_root)
		{
			var name = "__DEBRIS_CHUNKS__";
			var found = GameObject.Find(name);
			if (found)
			{
				_root = found.transform;
			}

			if (!_root)
			{
				_root = new GameObject().transform;
				_root.transform.position = Vector3.zero;
				_root.name = name;
			}
		}

		return _root;
	}

	/// <summary>
	/// Each rigidbody, taken from the collider or its direct parent, is pushed once, and the return
	/// value is the number pushed. The radius is floored at 2, and power is recomputed for each
	/// body as max(power/4, radius*250). With power 1000 and radius 3, the first body gets max(250,
	/// 750) = 750.
	/// </summary>
	private static int Explode(Vector3 explosionPos, float power, float radius, float liftModifier = 0.1f)
	{
		var cs = Physics.OverlapSphere(explosionPos, radius, 1 << DefaultLayer);
		var togo = new HashSet<Rigidbody>();
		foreach (var c in cs)
		{
			var rb = c.GetComponent<Rigidbody>();

			if (rb == null)
			{
				var p = c.transform.parent;
				if (p)
				{
					rb = p.GetComponent<Rigidbody>();
				}
			}

			if (rb != null && !togo.Contains(rb))
			{
				radius = Mathf.Max(radius, 2.0f);
				power = Mathf.Max(power / 4.0f, radius * 250);
				rb.AddExplosionForce(power, explosionPos, radius, liftModifier);
				togo.Add(rb);
			}
		}

		return togo.Count;
	}

	/// <summary>
	/// A bottom between -0.2 and 0 is raised to -0.001. For example, a bottom at -0.15 moves up by
	/// 0.149. A bottom in [0, 0.1) is raised by 0.085, and other bottoms stay where they are.
	/// </summary>
	private static void CorrectLift(MeshRenderer mr)
	{
		var tgt = mr.transform.position;
		if (mr.bounds.min.y > -0.2f && mr.bounds.min.y < 0)
		{
			tgt.y += -mr.bounds.min.y - 0.001f;
		}
		else if (mr.bounds.min.y >= 0 && mr.bounds.min.y < 0.1f) // small chunks come slightly above the ground
		{
			tgt.y += 0.085f;
		}

		mr.transform.position = tgt;
	}

	private static void DisableColliders(MeshRenderer mr)
	{
		foreach (var c in mr.gameObject.GetComponentsInChildren<Collider>())
		{
			c.enabled = false;
		}
	}

	private static void DestroyRendAndColliders(MeshRenderer mr)
	{
		DisableColliders(mr);
		Destroy(mr);
	}

	/// <summary>
	/// The whole GameObject is deactivated, but only the MeshRenderer component is destroyed.
	/// </summary>
	private static void Destroy(MeshRenderer mr)
	{
		mr.enabled = false;
		mr.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(mr);
	}

	/// <summary>
	/// Skips destroyed chunks, because a chunk can be destroyed between the fracture Tick and the
	/// release Tick.
	/// </summary>
	private static void DisableKinematic(Transform[] chunks)
	{
		foreach (var rb in chunks)
			if (rb)
				rb.GetComponent<Rigidbody>().isKinematic = false;
	}

	private static void EnableKinematic(Transform[] chunks)
	{
		foreach (var rb in chunks) rb.GetComponent<Rigidbody>().isKinematic = true;
	}

	private static void MoveToDefaultLayer(Transform[] chunks)
	{
		foreach (var rb in chunks) rb.gameObject.layer = DefaultLayer;
	}

	/// <summary>
	/// Adds the chunks and then sorts the whole list by descending child count. UpdateLifes kills
	/// everything past the cap from the end, so the chunks with the fewest children go first.
	/// </summary>
	private static void AddRigidBodyLifes(Transform[] trash, List<Life> lifes, float debrisMinLife = 5,
		float debrisMaxLife = 10)
	{
		MoveToDefaultLayer(trash);
		EnableKinematic(trash);
		AddLifes(trash, lifes, debrisMinLife, debrisMaxLife);
		lifes.Sort((a, b) =>
		{
			int av = a.Transform.childCount, bv = b.Transform.childCount;
			return av == bv ? 0 : av < bv ? 1 : -1;
		});
	}

	private static void AddLifes(Transform[] trash, List<Life> lifes, float debrisMinLife = 5,
		float debrisMaxLife = 10)
	{
		foreach (var t in trash)
			if (t && t.gameObject)
				lifes.Add(new Life {TimeLeft = UnityEngine.Random.Range(debrisMinLife, debrisMaxLife), Transform = t});
	}

	private static void KillLife(Life l, bool skipRecycle)
	{
		// Destroys the object when recycling is skipped or when Fracture.RecycleChunk returns
		// false.
		if (skipRecycle || !Fracture.RecycleChunk(l.Transform))
		{
			UnityEngine.Object.Destroy(l.Transform.gameObject);
		}
	}

	private static void UpdateLifes(List<Life> lifes, int numAllowedChunks = 100, bool skipRecycle = false)
	{
		var dt = Time.deltaTime;

		// The loop runs backwards so that RemoveAt leaves the indices still to be visited
		// unchanged.
		for (var i = lifes.Count - 1; i >= 0; i--)
		{
			var l = lifes[i];
			l.TimeLeft -= dt;

			// destroy unexisting life
			if (!l.Transform || !l.Transform.gameObject)
			{
				lifes.RemoveAt(i);
				continue;
			}

			// destroy if ready
			if (l.TimeLeft <= 0 || i >= numAllowedChunks)
			{
				KillLife(l, skipRecycle);
				lifes.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Runs only for explosion sizes of 3 or more. It never removes the first four entries, since
	/// the loop stops at index 4. Objects whose largest side is under 15% of the explosion size are
	/// destroyed. For a size of 10, anything under 1.5 is dropped.
	/// </summary>
	private static void ClearSmallObjects(List<MeshRenderer> list, Bounds doomedBounds, float explosionSize)
	{
		if (explosionSize < 3f)
			return;
		if (list.Count == 0)
			return;
		int origCount = list.Count;

		// clear small objects: those that are under 15% in size, compared to the explosion size
		// issue: lots of small chunks
		// fix: don't bother about smaller ones
		for (var i = list.Count - 1; i >= 4; i--)
		{
			var r = list[i];
			var objSizeMax = Mathf.Max(r.bounds.size.x, r.bounds.size.y, r.bounds.size.z);
			if (objSizeMax / explosionSize < 0.15f) //3 out of 20
			{
				DestroyRendAndColliders(r);
				list.RemoveAt(i);
			}
		}
		Debug.Log("DebrisChunks: Removed small objects: " + (origCount - list.Count) + " out of " + origCount +
		          " . Explosion Size: " + explosionSize);
	}

	private static void ClearDoomedList(List<MeshRenderer> doomed)
	{
		foreach (var mr in doomed)
		{
			DestroyRendAndColliders(mr);
		}

		doomed.Clear();
	}

	/// <summary>
	/// Fractures up to maxToFracture of the largest queued renderers and gives their chunks
	/// lifetimes. It then destroys every queued renderer, whether it was fractured or not.
	/// </summary>
	private static void TryFractureAndDestroy(List<MeshRenderer> doomed, Bounds doomedBounds, out Transform[] newChunks,
		List<Life> lifes,
		int maxToFracture, float debrisMinLife, float debrisMaxLife)
	{
		newChunks = null;

		float explosionSize =
			Mathf.Max(doomedBounds.size.x, doomedBounds.size.y, doomedBounds.size.z);

		// Bounds this small cannot be fractured usefully, so every queued renderer is destroyed.
		if (explosionSize < 0.01f)
		{
			Debug.LogWarning("DebrisChunks: Zero size explosion. Problematic renderers: ");
			foreach (var r in doomed)
			{
				Debug.LogWarning("    " + r + " bounds: " + r.bounds, r);
			}

			ClearDoomedList(doomed);
			return;
		}

		const bool skipFar = false;
		// The small-object filter applies only to explosion sizes below 13.
		if (explosionSize < 13) //trial and mostly error
		{
			ClearSmallObjects(doomed, doomedBounds, explosionSize);
			if (doomed.Count == 0)
			{
				Debug.LogWarning("DebrisChunks: Small objects filter cleared all doomed objects.");
				return;
			}
		}

		// take at most maxToFracture of the biggest chunks
		// small ones create too much fractures and never get a chance to stick around
		doomed.Sort((a, b) =>
		{
			var aMax = Mathf.Max(a.bounds.size.x, a.bounds.size.y, a.bounds.size.z);
			var bMax = Mathf.Max(b.bounds.size.x, b.bounds.size.y, b.bounds.size.z);

			if (aMax == bMax)
				return 0;
			return aMax < bMax ? 1 : -1;
		});
		var count = Mathf.Min(doomed.Count, maxToFracture);
		var doomedCopy = new MeshRenderer[count];
		doomed.CopyTo(0, doomedCopy, 0, count);

		const bool big = false;
		var breakingForce = 0.2f;

		try
		{
			// Above 13, each renderer under 19.5 is fractured on its own. A size of exactly 13
			// takes the combined path below.
			if (explosionSize > 13) // hack
			{
				Debug.LogWarning("DebrisChunks: Too large box for renderers, fracturing individual renderers.");
				var allChunks = new List<Transform>();
				foreach (var r in doomedCopy)
				{
					var sz = Mathf.Max(r.bounds.size.x, r.bounds.size.y, r.bounds.size.z);
					if (sz < 19.5f && Fracture.TryRandomFractureObjects(new[] {r}, breakingForce, out var rChunks, skipFar,
						    GetRoot(),
						    big))
					{
						// Chunks of every renderer are gathered, so all of them are released and
						// pushed in the next Tick.
						AddRigidBodyLifes(rChunks, lifes, debrisMinLife, debrisMaxLife);
						allChunks.AddRange(rChunks);
						newChunks = allChunks.ToArray();
					}
					else
					{
						Debug.LogError("DebrisChunks: Unusually big renderer, sz: " + sz + ", " + r, r);
					}
				}
			}
			else
			{
				// Fractures all copied renderers in one call; chunks get lifetimes only if the
				// call returns true.
				if (Fracture.TryRandomFractureObjects(doomedCopy, breakingForce, out newChunks, skipFar, GetRoot(),
					    big))
				{
					AddRigidBodyLifes(newChunks, lifes, debrisMinLife, debrisMaxLife);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
			Debug.LogError("Exception while Fracturing.");
			Debug.LogError("Problematic objects:");
			foreach (var r in doomedCopy)
			{
				Debug.LogError("    " + r, r);
			}
		}

		// This runs after both success and exception.
		ClearDoomedList(doomed);
	}

	/// <summary>
	/// Drops entries whose transform is gone or inactive, that have no Animator, or that have
	/// waited more than 6 seconds. An entry keeps waiting while its animator is enabled or any
	/// child rigidbody is non-kinematic. Otherwise it builds a hulk at the actor's position and
	/// rotation under the given parent.
	/// </summary>
	private static void UpdateHulks()
	{
		for (var i = _doomedForHulk.Count - 1; i >= 0; i--)
		{
			var h = _doomedForHulk[i];
			var t = h.Transform;
			if (t == null)
			{
				_doomedForHulk.RemoveAt(i);
				continue;
			}

			var go = t.gameObject;
			if (!go.activeInHierarchy)
			{
				_doomedForHulk.RemoveAt(i);
				continue;
			}

			var animator = t.GetComponentInChildren<Animator>();
			if (!animator)
			{
				_doomedForHulk.RemoveAt(i);
				continue;
			}

			if (h.Age > 6)
			{
				Debug.LogError(
					"DebrisChunks: There is a dead actor waiting too long to get a hulk (either animated or ragdolling): " +
					t + " corpse age: " + h.Age, t);
				_doomedForHulk.RemoveAt(i);
				continue;
			}

			// Age grows after the check, so the 6-second test uses the previous Tick's age.
			h.Age += Time.deltaTime;

			if (animator.enabled)
				continue;

			var rbs = t.GetComponentsInChildren<Rigidbody>();
			var ragdolled = false;
			foreach (var rb in rbs)
			{
				if (rb.isKinematic)
					continue;
				ragdolled = true;
				break;
			}

			if (ragdolled)
				continue;

			var toBake = go;
			var hulk = new GameObject {name = "__HULK__" + t.name};
			hulk.transform.parent = h.Parent;
			hulk.transform.position = t.position;
			hulk.transform.rotation = t.rotation;

			// Each skinned renderer becomes a child object on the ObstacleMedMonster layer at the
			// hulk's origin. The child gets a baked mesh, a copy of the material array and a
			// convex MeshCollider that shares the baked mesh. The skinned renderer is then
			// destroyed.
			var smrs = toBake.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (var smr in smrs)
			{
				var submesh = new GameObject();
				submesh.name = smr.name;
				submesh.layer = LayerMask.NameToLayer("ObstacleMedMonster");
				submesh.transform.position = Vector3.zero;
				submesh.transform.parent = hulk.transform;
				submesh.transform.localPosition = Vector3.zero;
				submesh.transform.localRotation = Quaternion.identity;

				var mf = submesh.AddComponent<MeshFilter>();
				mf.mesh = new Mesh();
				mf.sharedMesh.name = smr.sharedMesh.name;
				smr.BakeMesh(mf.sharedMesh);
				Debug.Log("DebrisChunks: Baking " + mf.sharedMesh.name, smr);

				var mr = submesh.AddComponent<MeshRenderer>();
				var mats = new Material[smr.sharedMaterials.Length];
				for (var j = 0; j < smr.sharedMaterials.Length; j++)
				{
					mats[j] = smr.sharedMaterials[j];
				}

				mr.materials = mats;

				var mc = submesh.AddComponent<MeshCollider>();
				mc.sharedMesh = mf.sharedMesh;
				mc.convex = true;

				UnityEngine.Object.Destroy(smr);
			}

			// The entry is removed before the callback runs, so the callback cannot see it still
			// queued.
			_doomedForHulk.RemoveAt(i);
			h.OnPlace(hulk.transform);
		}
	}
}
