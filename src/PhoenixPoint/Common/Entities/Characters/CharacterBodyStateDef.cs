/*
 * Data asset listing the item defs that CharacterBodyState instantiates as a character's body
 * parts.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.Items;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    [CreateAssetMenu(fileName = "CharacterBodyStateDef", menuName = "Defs/Characters/CharacterBodyState")]
    public class CharacterBodyStateDef : ObjectDef
    {
        /// <summary>
        /// Instantiated in this order; at least one part should be in the Upper group, or setup
        /// logs an error.
        /// </summary>
        public ItemDef[] BodyPartsDefs;
    }
}
