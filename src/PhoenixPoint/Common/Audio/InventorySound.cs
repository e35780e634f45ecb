/*
 * Plays inventory-screen sounds from Wwise events held in an InventorySoundDef asset, posting each
 * event on this component's own game object. The screen calls one method per user action: a cursor
 * entering a slot, picking up, dropping, loading or unloading an item, or switching soldier. Each
 * method reads the def through the InventorySoundDef property and posts its event only when that
 * event is valid. Picking up an item also passes an item context through the def's optional sound
 * event handler.
 */
using System;
using Base.Audio;
using Base.Defs;
using Base.Levels;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Geoscape.Events.Eventus;
using UnityEngine;

namespace PhoenixPoint.Common.Audio
{
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "InventorySoundDef", menuName = "Defs/Audio/InventorySoundDef")]
    public class InventorySoundDef : GamestateSoundDef
    {
        [Tooltip("hover with mouse or select field with cursor")]
        public AK.Wwise.Event EnterEvent;
        public AK.Wwise.Event ReloadEvent;
        public AK.Wwise.Event UnloadEvent;
        public AK.Wwise.Event PickEvent;
        public AK.Wwise.Event DropEvent;
        /// <summary>
        /// Optional. Only the pick-up path uses it, passing a context that carries just the picked
        /// item's def.
        /// </summary>
        public SoundEventHandlerDef EventHandler;
        [Tooltip("only used in the geoscape")]
        public AK.Wwise.Event ChangeSoldierEvent;
    }
    public class InventorySound : GamestateSound
    {
        public InventorySoundDef InventorySoundDef
        {
            get
            {
                // This uses an as-cast, so it is null when the base SoundDef is absent or is a
                // different def type. The cursor, drop and soldier-change methods return early in
                // that case.
                return this.SoundDef as InventorySoundDef;
            }
        }

        public void OnCursorEnter()
        {
            if (this.InventorySoundDef == null || !this.InventorySoundDef.EnterEvent.IsValid())
            {
                return;
            }
            this.InventorySoundDef.EnterEvent.Post(base.gameObject);
        }


        public void OnItemPickedUp(ICommonItem item)
        {
            if (this.InventorySoundDef.EventHandler != null)
            {
                // Only the item def is supplied; the two other context arguments are left null.
                ItemContext context = new ItemContext(null, null, item.ItemDef);
                this.InventorySoundDef.EventHandler.HandleAudioEvent(base.gameObject, context);
            }
            // This check runs independently of the handler above, so one pick-up can play both the
            // handler's audio and the pick event.
            if (this.InventorySoundDef.PickEvent.IsValid())
            {

                this.InventorySoundDef.PickEvent.Post(base.gameObject);
            }
        }

        public void OnItemDropped(bool valid = true)
        {
            if (this.InventorySoundDef == null)
            {
                return;
            }
            // A caller passing valid as false gets no sound, even when DropEvent is set.
            if (valid && this.InventorySoundDef.DropEvent.IsValid())
            {

                this.InventorySoundDef.DropEvent.Post(base.gameObject);
            }
        }
        public void OnItemLoaded()
        {
            if (this.InventorySoundDef.ReloadEvent.IsValid())
            {

                this.InventorySoundDef.ReloadEvent.Post(base.gameObject);
            }
        }

        public void OnItemUnloaded()
        {
            if (this.InventorySoundDef.UnloadEvent.IsValid())
            {

                this.InventorySoundDef.UnloadEvent.Post(base.gameObject);
            }
        }

        public void OnSoldierChanged()
        {
            if (this.InventorySoundDef == null || !this.InventorySoundDef.ChangeSoldierEvent.IsValid())
            {
                return;
            }
            this.InventorySoundDef.ChangeSoldierEvent.Post(base.gameObject);
        }
    }
}
