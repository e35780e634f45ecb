/*
 * Carries a target as an actor, a game object and a position, with any subset of them set.
 */
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class GeoAbilityTarget
{
	public GeoActor Actor;

	public Vector3 Position;

	public GameObject GameObject;

	public GeoAbilityTarget()
	{
	}

	/// <summary>
	/// Takes the position from actor.Pos and the game object from the actor's component.
	/// </summary>
	public GeoAbilityTarget(GeoActor actor)
	{
		Actor = actor;
		GameObject = ((Component)actor).gameObject;
		Position = actor.Pos;
	}

	/// <summary>
	/// Actor stays null; the position is read from the object's transform when the target is
	/// constructed.
	/// </summary>
	public GeoAbilityTarget(GameObject gameObject)
	{
		GameObject = gameObject;
		Position = GameObject.transform.position;
	}

	public GeoAbilityTarget(GameObject gameObject, Vector3 pos)
	{
		GameObject = gameObject;
		Position = pos;
	}

	public GeoAbilityTarget(Vector3 pos)
	{
		Position = pos;
	}

	public GeoAbilityTarget(GeoAbilityTarget other)
	{
		CopyFrom(other);
	}

	/// <summary>
	/// Copies field by field, so the copy refers to the same actor and game object as the source.
	/// </summary>
	public void CopyFrom(GeoAbilityTarget other)
	{
		Actor = other.Actor;
		GameObject = other.GameObject;
		Position = other.Position;
	}
}
