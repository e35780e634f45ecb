/*
 * Serializable snapshot naming a status's def, built by GenerateStatusResult.
 */
using Base.Serialization.General;

namespace Base.Entities.Statuses
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class StatusResult
    {
        public StatusDef Def;
    }
}
