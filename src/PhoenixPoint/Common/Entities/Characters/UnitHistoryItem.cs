/*
 * Base record of one history event, holding its kind and a numeric amount; it is serialized
 * through the marked fields and printed as the kind's name followed by the amount.
 */
using Base;
using Base.Core;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType]
    public class UnitHistoryItem
    {
        [SerializeMember]
        public UnitHistoryItemType Type;

        [SerializeMember]
        public float Points;

        public UnitHistoryItem()
        {
        }

        public UnitHistoryItem(UnitHistoryItemType type, float points = 0)
        {
            Type = type;
            Points = points;
        }

        public override string ToString()
        {
            return $"{Global.GetName(Type)}: {Points}";
        }
    }
}
