/*
 * Plain serializable snapshot of a stat's name, bounds and value; Ratio gives where Value sits
 * between Min and Max.
 */
using Base.Serialization.General;

namespace Base.Entities.Statuses
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class StatResult
    {
        public string Name;
        public float Min;
        public float Max;
        public float Value;
        public float Ratio => (Value - Min) / (Max - Min);

        public override string ToString() => $"{Name}: {Value}/{Max}";
    }
}
