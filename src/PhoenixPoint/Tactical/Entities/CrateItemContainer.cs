/*
 * Adds an open state to a crate's item container. Recording saves CrateComponent.IsOpen into the
 * instance data, and processing that data opens the crate again. A closed record leaves the crate
 * as it is.
 */
using PhoenixPoint.Common.Entities.Addons;
using Base.Core;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Entities.Effects;
using Base.Defs;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Serialization;
using Base.Entities.Effects.ApplicationConditions;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base;
using Base.Entities;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
    public class CrateItemContainer : ItemContainer
    {
        // Fields
        private CrateComponent _crateComponent;

        // Properties
        public CrateItemContainerDef CrateItemContainerDef { get { return (CrateItemContainerDef)BaseDef; } }

        // Methods
        public override void Initialize()
        {
            base.Initialize();
            // Must run before ProcessInstanceData or RecordInstanceData, since both use this
            // component; it stays null if the object has no CrateComponent.
            _crateComponent = GetComponent<CrateComponent>();
        }

        public override void ProcessInstanceData(ActorInstanceData instanceData)
        {
            base.ProcessInstanceData(instanceData);
            // The cast assumes the data came from CrateItemContainerDef.CreateInstanceData and
            // fails for any other instance data type.
            if (((CrateItemContainerInstanceData)instanceData).IsOpen)
            {
                _crateComponent.Open();
            }
        }

        protected override void RecordInstanceData(ActorInstanceData instData)
        {
            base.RecordInstanceData(instData);
            ((CrateItemContainerInstanceData)instData).IsOpen = _crateComponent.IsOpen();
        }
    }
}
