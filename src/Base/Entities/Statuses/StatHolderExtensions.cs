/*
 * Registers the stats of a stat holder by reflection. Each public field holding a BaseStat is
 * initialized with a name, an owner and a StatsRepo, and fields holding nested stat holders are
 * registered in turn. GetStats collects the direct stat fields the same way without registering
 * them.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Base.Entities.Statuses
{
    public static class StatHolderExtensions
    {
        /// <summary>
        /// To be used on Awake or Init!
        /// To register custom <see cref="StatHolder"/>s you must mark them with Customizable and if they aren't
        /// Monobehaviour mark them with SerializeType
        /// </summary>
        public static void RegisterStats(this StatHolder holder, StatusComponent statusComponent, string namePrefix = null, StatHolder ownerHolder = null)
        {
            holder.RegisterStats(statusComponent.StatsRepo, namePrefix, ownerHolder);
        }

        /// <summary>
        /// To be used on Awake or Init!
        /// To register custom <see cref="StatHolder"/>s you must mark them with Customizable and if they aren't
        /// Monobehaviour mark them with SerializeType
        /// </summary>
        public static void RegisterStats(this StatHolder holder, StatsRepo statsRepo, string namePrefix = null, StatHolder ownerHolder = null)
        {
            // The stats of a holder nested inside another can be attributed to the outer holder
            // through ownerHolder.
            StatHolder ownerRef = ownerHolder ?? holder;
            // GetFields with no arguments covers public fields only, so private stats are skipped.
            foreach (FieldInfo field in holder.GetType().GetFields())
            {
                var fieldType = field.FieldType;
                if (typeof(BaseStat).IsAssignableFrom(fieldType))
                {
                    BaseStat baseStat = (BaseStat) field.GetValue(holder);
                    if (baseStat == null)
                    {
                        // Every public stat field must already be assigned; a null one stops
                        // registration with this exception, after any earlier fields were already
                        // registered.
                        throw new System.NullReferenceException("StatHolder.RegisterStats found a null stat field named " + field.Name + " in class " + holder.GetType().Name);
                    }

                    // The prefix is prepended directly; e.g. prefix Arm and field Strength give
                    // ArmStrength.
                    string name = namePrefix != null ? namePrefix + field.Name : field.Name;
                    baseStat.Init(name, ownerRef, statsRepo);
                }

                if (typeof(StatHolder).IsAssignableFrom(fieldType))
                {
                    var holderField = (StatHolder) field.GetValue(holder);
                    // Nested holders are registered with no prefix and as their own owners; a
                    // field that is null here makes the recursive call throw.
                    holderField.RegisterStats(statsRepo);
                }
            }
        }

        private static bool IsFieldBaseStat(this StatHolder holder, FieldInfo field)
        {
            var fieldType = field.FieldType;

            if (!typeof(BaseStat).IsAssignableFrom(fieldType)) return false;
            if (!typeof(StatHolder).IsAssignableFrom(fieldType)) return false;

            return true;
        }

        public static List<BaseStat> GetStats(this StatHolder holder, StatsRepo statsRepo)
        {
            List<BaseStat> retList = new List<BaseStat>();
            
            // Only direct fields are collected; nested holders are not searched.
            foreach (FieldInfo field in holder.GetType().GetFields())
            {
                var fieldType = field.FieldType;
                if (typeof(BaseStat).IsAssignableFrom(fieldType))
                {
                    BaseStat baseStat = (BaseStat) field.GetValue(holder);
                    if (baseStat == null)
                    {
                        throw new System.NullReferenceException("StatHolder.RegisterStats found a null stat field named " + field.Name + " in class " + holder.GetType().Name);
                    }

                    retList.Add(baseStat);
                }
            }
            
            return retList;
        }

    }
}
