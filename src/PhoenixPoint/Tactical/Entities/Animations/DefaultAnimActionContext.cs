/*
 * Declares an empty public class in the tactical animations namespace; it has no fields,
 * properties or methods, so instances carry no state or behavior.
 */
using Base.Core;
using Base.Entities.Abilities;
using Base.Utils;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	public class DefaultAnimActionContext
	{
	}
}
