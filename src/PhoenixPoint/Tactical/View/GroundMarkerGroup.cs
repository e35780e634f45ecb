/*
 * Named groups for ground markers, numbered implicitly from Deployment (0) to Tutorial (7).
 */
namespace PhoenixPoint.Tactical.View
{
	public enum GroundMarkerGroup
	{
		Deployment,
		HoverSelection,
		HoverContext,
		Selection,
		Team,
		Action,
		HoveredAbilityAction,
		Tutorial
	}
}
