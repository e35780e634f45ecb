/*
 * Represents one reason an ability cannot be used, as a value that holds only a string key.
 * Equality, inequality and hashing all look at that key alone, so a value built from any string
 * equals a predefined reason with the same text. Display text comes from a message lookup that is
 * fetched from the game's SharedData component on first use and then cached statically, so
 * ToString needs the game to be running. The static readonly fields are the ready-made reasons,
 * and each one's key is the same text as its field name.
 */
using Base.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;


namespace PhoenixPoint.Common.Entities
{
    /// <summary>
    /// As a struct, default(AbilityDisabledState) has a null Key. Two defaults compare equal
    /// because null == null for strings, but hashing needs a non-null Key.
    /// </summary>
    public struct AbilityDisabledState
    {
        /// <summary>
        /// Lazily resolves the shared lookup that every instance's ToString uses. The lookup is
        /// done again on each access while the cached field is still null, and once it is non-null
        /// it is kept for the life of the process.
        /// </summary>
        private static MessagesByKeyDef MessagesByKeyDef
        {
            get
            {
                if (AbilityDisabledState._messagesByKeyDef == null)
                {
                    AbilityDisabledState._messagesByKeyDef = GameUtl.Game().GetComponent<SharedData>().MessagesByKeyDef;
                }
                return AbilityDisabledState._messagesByKeyDef;
            }
        }

        /// <summary>
        /// Stores the key exactly as given, with no check against the predefined list, so any
        /// string (or null) forms a valid value.
        /// </summary>
        public AbilityDisabledState(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Passes the whole value, not just Key, to the message lookup, so the text returned
        /// depends entirely on how that lookup maps this reason.
        /// </summary>
        public override string ToString()
        {
            return AbilityDisabledState.MessagesByKeyDef.GetMessageByKey(this);
        }

        /// <summary>
        /// Compares keys with string equality, which is ordinal and case-sensitive. For example,
        /// new AbilityDisabledState("TurnEnded") == TurnEnded is true, while a value built from
        /// "turnended" is not.
        /// </summary>
        public static bool operator ==(AbilityDisabledState lhs, AbilityDisabledState rhs)
        {
            return lhs.Key == rhs.Key;
        }

        /// <summary>
        /// Defined as the exact negation of == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(AbilityDisabledState lhs, AbilityDisabledState rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Accepts only a boxed AbilityDisabledState. Null or any other type, including a string
        /// holding the same key, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null obj yields a null type, which never equals typeof(AbilityDisabledState), so
            // the null case falls into the false branch without calling GetType.
            bool otherType = ((obj != null) ? obj.GetType() : null) != typeof(AbilityDisabledState);
            // The unboxing cast only runs when the type check passed, because && short-circuits,
            // so it cannot fail here.
            return !otherType && this == (AbilityDisabledState)obj;
        }

        /// <summary>
        /// Uses the key's hash so that values equal under == get equal hashes, which lets this type
        /// work as a dictionary or hash-set key.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        /// <summary>
        /// One cache shared by all instances. It starts null and is filled by the MessagesByKeyDef
        /// getter.
        /// </summary>
        private static MessagesByKeyDef _messagesByKeyDef;

        /// <summary>
        /// Public and writable, but since this is a struct, assigning it changes only that copy. A
        /// copy already stored as a dictionary key keeps its old key and hash.
        /// </summary>
        public string Key;

        /// <summary>
        /// The predefined reasons are static readonly, so their Key cannot be assigned from outside
        /// the static initializer. The compiler rejects NotDisabled.Key = "x", which keeps these
        /// shared values fixed.
        /// </summary>
        public static readonly AbilityDisabledState NotDisabled = new AbilityDisabledState("NotDisabled");

        public static readonly AbilityDisabledState NoMoreCharges = new AbilityDisabledState("NoMoreCharges");

        public static readonly AbilityDisabledState NoMoreConsumableCharges = new AbilityDisabledState("NoMoreConsumableCharges");

        public static readonly AbilityDisabledState NotEnoughWillPoints = new AbilityDisabledState("NotEnoughWillPoints");

        public static readonly AbilityDisabledState NotEnoughActionPoints = new AbilityDisabledState("NotEnoughActionPoints");

        public static readonly AbilityDisabledState NeedsWholeTurn = new AbilityDisabledState("NeedsWholeTurn");

        public static readonly AbilityDisabledState NeedsMovementLeft = new AbilityDisabledState("NeedsMovementLeft");

        public static readonly AbilityDisabledState RequirementsNotMet = new AbilityDisabledState("RequirementsNotMet");

        public static readonly AbilityDisabledState NoMoreUsesThisTurn = new AbilityDisabledState("NoMoreUsesThisTurn");

        public static readonly AbilityDisabledState NoSuitableEquipment = new AbilityDisabledState("NoSuitableEquipment");

        public static readonly AbilityDisabledState NotEnoughHands = new AbilityDisabledState("NotEnoughHands");

        public static readonly AbilityDisabledState TurnEnded = new AbilityDisabledState("TurnEnded");

        public static readonly AbilityDisabledState OtherAbilityNeeded = new AbilityDisabledState("OtherAbilityNeeded");

        public static readonly AbilityDisabledState OtherWeaponAbilityNeeded = new AbilityDisabledState("OtherWeaponAbilityNeeded");

        /// <summary>
        /// The action-range and attack-range reasons have separate keys, so code can tell them
        /// apart and each can resolve to its own message.
        /// </summary>
        public static readonly AbilityDisabledState OutOfWeaponActionRange = new AbilityDisabledState("OutOfWeaponActionRange");

        public static readonly AbilityDisabledState OutOfWeaponAttackRange = new AbilityDisabledState("OutOfWeaponAttackRange");

        public static readonly AbilityDisabledState OutOfAbilityRange = new AbilityDisabledState("OutOfAbilityRange");

        public static readonly AbilityDisabledState NoDirectLineToTarget = new AbilityDisabledState("NoDirectLineToTarget");

        public static readonly AbilityDisabledState WeaponClippingIntoTarget = new AbilityDisabledState("WeaponClippingIntoTarget");

        public static readonly AbilityDisabledState NoValidTarget = new AbilityDisabledState("NoValidTarget");

        public static readonly AbilityDisabledState BodyPartUntargetable = new AbilityDisabledState("BodyPartUntargetable");

        /// <summary>
        /// Each key string here must stay identical to the text the message lookup expects for it,
        /// because ToString resolves text through that lookup.
        /// </summary>
        public static readonly AbilityDisabledState CharacterIsPanicked = new AbilityDisabledState("CharacterIsPanicked");

        public static readonly AbilityDisabledState ActorIsDisabled = new AbilityDisabledState("ActorIsDisabled");

        public static readonly AbilityDisabledState NoMembersInYourSquad = new AbilityDisabledState("NoMembersInYourSquad");

        public static readonly AbilityDisabledState YourSquadIsAtFullWillPoints = new AbilityDisabledState("YourSquadIsAtFullWillPoints");

        public static readonly AbilityDisabledState BodyPartIsDisabled = new AbilityDisabledState("BodyPartIsDisabled");

        public static readonly AbilityDisabledState EquipmentIsDisabled = new AbilityDisabledState("EquipmentIsDisabled");

        public static readonly AbilityDisabledState EquipmentNotActive = new AbilityDisabledState("EquipmentNotActive");

        public static readonly AbilityDisabledState EquipmentNotSelected = new AbilityDisabledState("EquipmentNotSelected");

        public static readonly AbilityDisabledState CharacterHasFloorSupport = new AbilityDisabledState("CharacterHasFloorSupport");

        public static readonly AbilityDisabledState YouAlreadyHaveMaximumActionPoints = new AbilityDisabledState("YouAlreadyHaveMaximumActionPoints");

        public static readonly AbilityDisabledState NoAmmoInInventory = new AbilityDisabledState("NoAmmoInInventory");

        public static readonly AbilityDisabledState EquipmentIsFullyLoaded = new AbilityDisabledState("EquipmentIsFullyLoaded");

        public static readonly AbilityDisabledState OffMap = new AbilityDisabledState("OffMap");

        public static readonly AbilityDisabledState NotMounted = new AbilityDisabledState("NotMounted");

        public static readonly AbilityDisabledState NoTurretInInventory = new AbilityDisabledState("NoTurretInInventory");

        public static readonly AbilityDisabledState NoWillpowerRecover = new AbilityDisabledState("NoWillpowerRecover");

        public static readonly AbilityDisabledState IncompatibleWithActor = new AbilityDisabledState("IncompatibleWithActor");

        public static readonly AbilityDisabledState ActorMissing = new AbilityDisabledState("ActorMissing");

        public static readonly AbilityDisabledState ActorStunned = new AbilityDisabledState("ActorStunned");

        public static readonly AbilityDisabledState BlockedByStatus = new AbilityDisabledState("BlockedByStatus");

        public static readonly AbilityDisabledState ActorIsNotProficient = new AbilityDisabledState("ActorIsNotProficient");

        /// <summary>
        /// The not-enough-build-resources reasons are split per build type, giving each its own key
        /// and its own message instead of one shared reason.
        /// </summary>
        public static readonly AbilityDisabledState NotEnoughBuildResourcesRadar = new AbilityDisabledState("NotEnoughBuildResourcesRadar");

        public static readonly AbilityDisabledState NotEnoughBuildResourcesRefuelStation = new AbilityDisabledState("NotEnoughBuildResourcesRefuelStation");

        public static readonly AbilityDisabledState NotEnoughBuildResourcesArmadillo = new AbilityDisabledState("NotEnoughBuildResourcesArmadillo");

        public static readonly AbilityDisabledState NotEnoughBuildResourcesSoldier = new AbilityDisabledState("NotEnoughBuildResourcesSoldier");

        public static readonly AbilityDisabledState NotEnoughBuildResourcesEmergencyRefuel = new AbilityDisabledState("NotEnoughBuildResourcesEmergencyRefuel");

        public static readonly AbilityDisabledState RadarAlreadyPresent = new AbilityDisabledState("RadarAlreadyPresent");

        public static readonly AbilityDisabledState RefuelStationAlreadyPresent = new AbilityDisabledState("RefuelStationAlreadyPresent");

        public static readonly AbilityDisabledState RadarBuildForbidden = new AbilityDisabledState("RadarBuildForbidden");

        public static readonly AbilityDisabledState RefuelStationBuildForbidden = new AbilityDisabledState("RefuelStationBuildForbidden");

        public static readonly AbilityDisabledState BuildArmadilloForbidden = new AbilityDisabledState("BuildArmadilloForbidden");

        /// <summary>
        /// The while-travelling reasons are distinct keys per action, so comparing against
        /// CantBuildRadarWhileTravelling will not match CantScanWhileTravelling.
        /// </summary>
        public static readonly AbilityDisabledState CantBuildRadarWhileTravelling = new AbilityDisabledState("CantBuildRadarWhileTravelling");

        public static readonly AbilityDisabledState CantBuildRefuelStationWhileTravelling = new AbilityDisabledState("CantBuildRefuelStationWhileTravelling");

        public static readonly AbilityDisabledState NotEnoughSoldiersForMission = new AbilityDisabledState("NotEnoughSoldiersForMission");

        public static readonly AbilityDisabledState MissionNotAvailable = new AbilityDisabledState("MissionNotAvailable");

        public static readonly AbilityDisabledState CantEmergencyRefuelWhileTravelling = new AbilityDisabledState("CantEmergencyRefuelWhileTravelling");

        public static readonly AbilityDisabledState CantLaunchMissionInAir = new AbilityDisabledState("CantLaunchMissionInAir");

        public static readonly AbilityDisabledState VehicleFuelFull = new AbilityDisabledState("VehicleFuelFull");

        public static readonly AbilityDisabledState HostileBuildingForbidden = new AbilityDisabledState("HostileBuildingForbidden");

        public static readonly AbilityDisabledState NotEnoughResourcesToRecruitSoldier = new AbilityDisabledState("NotEnoughResourcesToRecruitSoldier");

        public static readonly AbilityDisabledState NotEnoughSpaceForRecruitSoldier = new AbilityDisabledState("NotEnoughSpaceForRecruitSoldier");

        public static readonly AbilityDisabledState NotEnoughSpaceForRecruitVehicle = new AbilityDisabledState("NotEnoughSpaceForRecruitVehicle");

        public static readonly AbilityDisabledState CantRecruitWhileTravelling = new AbilityDisabledState("CantRecruitWhileTravelling");

        public static readonly AbilityDisabledState NotAvailableRecruitInHaven = new AbilityDisabledState("NotAvailableRecruitInHaven");

        public static readonly AbilityDisabledState CantRecruitWhileHavenUnderAttack = new AbilityDisabledState("CantRecruitWhileHavenUnderAttack");

        public static readonly AbilityDisabledState CantScanWhileTravelling = new AbilityDisabledState("CantScanWhileTravelling");

        public static readonly AbilityDisabledState NoScanChargesLeft = new AbilityDisabledState("NoScanChargesLeft");

        /// <summary>
        /// Equality is ordinal, so this key matches only a string spelled exactly as written here;
        /// any other spelling produces a different reason.
        /// </summary>
        public static readonly AbilityDisabledState NotEnoughLivinQuartersSpaceForRecruitSoldier = new AbilityDisabledState("NotEnoughLivinQuartersSpaceForRecruitSoldier");

        public static readonly AbilityDisabledState NotEnoughVehicleSpaceForRecruitVehicle = new AbilityDisabledState("NotEnoughVehicleSpaceForRecruitVehicle");

        /// <summary>
        /// Like every reason above, this one is built once during static initialization and then
        /// shared by value wherever it is copied.
        /// </summary>
        public static readonly AbilityDisabledState NoSoldiersInVehicle = new AbilityDisabledState("NoSoldiersInVehicle");
    }
}
