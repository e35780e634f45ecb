namespace PhoenixPoint.Tactical.View
{
	/// <summary>
	/// Values are explicit and sparse, and Invalid = 0 is the default. Numbers such as 1 to 4, 29
	/// and 31 to 34 are unassigned, so keep each value when editing.
	/// </summary>
	public enum GroundMarkerType
	{
		Invalid = 0,
		/// <summary>
		/// No marker is drawn; the default, like Invalid.
		/// </summary>
		None = Invalid,
		GroundSelection = 5,
		FriendlySelection = 6,
		EnemySelection = 7,
		Friendly3x3Selection = 8,
		MultiturnMovePath = 10,
		Character3x3SelectionHover = 11,
		CharacterSelectionHover = 12,
		Move3x3Highlight = 13,
		MoveAndShoot = 14,
		MoveHighlight = 15,
		MovePath = 16,
		MoveAndShootPath = 17,
		MovePathDisabled = 47,
		MoveArea = 18,
		MoveAndShootArea = 19,
		AttackLine = 20,
		AttackRadius = 21,
		AttackLineNoTarget = 22,
		TargetLineCover = 23,
		TargetLineFlanked = 24,
		TargetLineDisabled = 25,
		AttackRadiusInvalid = 26,
		AttackCone = 27,
		AttackConeNoTarget = 28,
		AttackGround = 30,
		Cover = 35,
		Climb = 40,
		HealPosition = 41,
		HealTarget = 42,
		JetJumpLand = 43,
		JetJumpCurve = 44,
		CrateOpenPosMarker = 45,
		HealViroTarget = 46,
		ObjectivePosMarker = 48,
		InteractEnter = 50,
		InteractExit = 51,
		RamDirection = 60,
		BodySlamDirection = 61,
		OverwatchCone = 62,
		AimCone = 63,
		/// <summary>
		/// The four action points take 71 to 74 in the order of their suffix.
		/// </summary>
		MoveActionPoint1 = 71,
		MoveActionPoint2 = 72,
		MoveActionPoint3 = 73,
		MoveActionPoint4 = 74,
		Move5x5Highlight = 81,
		MeleeAttackPosition = 91,
		SpawnAbilityPosition = 93,
		AreaOfEffectAura = 100,
		AreaOfEffectOffensive = 101,
		/// <summary>
		/// The hover sizes follow each other: single is 112, 3x3 is 113 and 5x5 is 114.
		/// </summary>
		EnemyHover = 112,
		EnemyHover3x3 = 113,
		EnemyHover5x5 = 114,
		TutorialArrows = 120,
		TutorialPointer = 121
	}
}
