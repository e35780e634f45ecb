using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using System;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    /// <summary>
    /// Defines the modification of a taregtted stat
    /// </summary>
    [Serializable]
    public struct ItemStatModification : IEquatable<ItemStatModification>
    {
        /// <summary>
        /// Value defines the identifier of the stat modified.
        /// </summary>
        public StatModificationTarget TargetStat;

        /// <summary>
        /// Modification type defines what stat type should be modified.
        /// </summary>
        public Base.Entities.Statuses.StatModificationType Modification;

        /// <summary>
        /// Value of the modification.
        /// </summary>
        public float Value;

        /// <summary>
        /// The stat is passed on by its string form, so the text of TargetStat is what names the
        /// stat. A null source gives a modification with no source.
        /// </summary>
        public Base.Entities.Statuses.StatModification GetStatModification(object source)
            => new Base.Entities.Statuses.StatModification(this.Modification, this.TargetStat.ToString(), this.Value, source, 0f);

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Seed-and-multiply combining: the order of fields matters, so reordering these lines
            // changes every hash value.
            int hashCode = 2009936841;
            hashCode = (hashCode * -1521134295) + this.TargetStat.GetHashCode();
            hashCode = (hashCode * -1521134295) + this.Modification.GetHashCode();
            hashCode = (hashCode * -1521134295) + this.Value.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Returns bool indicating if this equipment item stat <paramref name="other"/> modification targets same stat modification - excluding <see cref="Value"/>
        /// </summary>
        /// <param name="other">The equipment item stat modification to compare to.</param>
        public bool Equals(ItemStatModification other)
            => this.GetStatModification(null) == other.GetStatModification(null);

        /// <summary>
        /// Returns bool indicating if <paramref name="obj"/> is equal to this equipment item stat modification.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        public override bool Equals(object obj)
            => base.Equals(obj);

        /// <summary>
        /// Goes through the typed Equals, not Equals(object), so the two can give different answers
        /// for the same pair.
        /// </summary>
        public static bool operator ==(ItemStatModification modification1, ItemStatModification modification2)
            => modification1.Equals(modification2);

        public static bool operator !=(ItemStatModification modification1, ItemStatModification modification2)
            => !(modification1 == modification2);
    }

    [Serializable]
    public struct EquipmentItemTagStatModification : IEquatable<EquipmentItemTagStatModification>
    {
        public GameTagDef ItemTag;
        public ItemStatModification EquipmentStatModification;

        /// <summary>
        /// Set only by the constructor below; a default or serialized instance has a null source.
        /// </summary>
        private readonly object _source;

        public object Source => this._source;

        /// <summary>
        /// Copies the tag and stat modification from tagMod but drops its source in favour of the
        /// given one.
        /// </summary>
        public EquipmentItemTagStatModification(EquipmentItemTagStatModification tagMod, object source)
        {
            this.ItemTag = tagMod.ItemTag;
            this.EquipmentStatModification = tagMod.EquipmentStatModification;
            this._source = source;
        }

        /// <summary>
        /// An explicit source wins; with null it falls back to the stored source, which may itself
        /// be null.
        /// </summary>
        public Base.Entities.Statuses.StatModification GetStatModification(object source = null)
            => this.EquipmentStatModification.GetStatModification(source ?? this._source);

        public override bool Equals(object obj)
        {
            // Null or any other type is unequal.
            if (!(obj is EquipmentItemTagStatModification)) { return false; }

            var mod = (EquipmentItemTagStatModification)obj;

            return EqualityComparer<GameTagDef>.Default.Equals(this.ItemTag, mod.ItemTag)
                && EqualityComparer<ItemStatModification>.Default.Equals(this.EquipmentStatModification, mod.EquipmentStatModification)
                && EqualityComparer<object>.Default.Equals(this._source, mod._source)
                && EqualityComparer<object>.Default.Equals(this.Source, mod.Source);
        }

        /// <summary>
        /// Covers the tag, the stat modification and the source; a null tag or source hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1967047266;
            hashCode = (hashCode * -1521134295) + EqualityComparer<GameTagDef>.Default.GetHashCode(this.ItemTag);
            hashCode = (hashCode * -1521134295) + EqualityComparer<ItemStatModification>.Default.GetHashCode(this.EquipmentStatModification);
            hashCode = (hashCode * -1521134295) + EqualityComparer<object>.Default.GetHashCode(this._source);
            return hashCode;
        }

        /// <summary>
        /// Each side builds its modification with its own stored source, so the sources take part
        /// in this comparison.
        /// </summary>
        public bool Equals(EquipmentItemTagStatModification other)
            => this.ItemTag == other.ItemTag
            && this.EquipmentStatModification.GetStatModification(this._source) == other.EquipmentStatModification.GetStatModification(other._source);

        public static bool operator ==(EquipmentItemTagStatModification modification1, EquipmentItemTagStatModification modification2)
            => modification1.Equals(modification2);

        public static bool operator !=(EquipmentItemTagStatModification modification1, EquipmentItemTagStatModification modification2)
            => !(modification1 == modification2);
    }
}
