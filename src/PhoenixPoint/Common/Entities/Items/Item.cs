/*
 * An item is an addon that can sit in an inventory component and highlight its visuals. The
 * inventory calls OnAddedToInventory and OnRemovedFromInventory to set and clear the owning
 * inventory. Actor is found through the addons manager's rig root, or else through that inventory.
 * Init subscribes to visual and tag changes. When visuals change, the item picks up a side
 * animator. RefreshTags creates a highlight controller on the visual root and applies color and
 * pattern tags to it; later tag changes refresh the controller's materials.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Animations;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Items
{
    public class Item : PhoenixPoint.Common.Entities.Addons.Addon, IHighlightable
    {
        public ItemDef ItemDef => (ItemDef)BaseDef;

        public DefRepository Repo { get; private set; }

        /// <summary>
        /// The ActorComponent on the addons manager's rig root container wins. Without one, the
        /// owning inventory's actor is used; with neither, the result is null.
        /// </summary>
        public ActorComponent Actor
        {
            get
            {
                AddonsManager addonsManager = this.GetAddonsManager();
                if (addonsManager != null && addonsManager.RigRootContainer != null)
                {
                    ActorComponent actorComponent = addonsManager.RigRootContainer.GetComponent<ActorComponent>();
                    if (actorComponent != null)
                    {
                        return actorComponent;
                    }
                }
                if (this.InventoryComponent != null)
                {
                    return this.InventoryComponent.Actor;
                }
                return null;
            }
        }

        /// <summary>
        /// Set by OnAddedToInventory and cleared by OnRemovedFromInventory, which
        /// InventoryComponent.AddItem and RemoveItem call.
        /// </summary>
        public InventoryComponent InventoryComponent { get; private set; }

        public Animator SideAnimator { get; protected set; }

        public AnimatorClipOverrides SideAnimatorOverrides { get; protected set; }

        public HighlightControllerComponent HighlightController { get; protected set; }

        public object Source { get; protected set; }

        /// <summary>
        /// True only when the addons manager is a CharacterAddonsManager with Dummy intent; any
        /// other manager, or none, gives false.
        /// </summary>
        protected bool IsDummyItem
        {
            get
            {
                CharacterAddonsManager characterAddonsManager = this.GetAddonsManager() as CharacterAddonsManager;
                return characterAddonsManager != null && characterAddonsManager.Intent == CharacterAddonsManager.AddonManagerIntent.Dummy;
            }
        }

        /// <summary>
        /// Both visuals events route to OnVisualsChanged. Changes to own tags go to
        /// OnGameTagsChanged, which has no effect until a highlight controller exists.
        /// </summary>
        public override void Init(BaseDef def, DefRepository repo)
        {
            base.Init(def, repo);

            Repo = repo;

            VisualsCreated += (addon) => OnVisualsChanged();
            VisualsDestroyed += (addon) => OnVisualsChanged();

            OwnTags.Changed += OnGameTagsChanged;
        }

        /// <summary>
        /// InventoryComponent.AddItem calls this before it raises its added event, passing the
        /// inventory itself as source when none is given.
        /// </summary>
        public virtual void OnAddedToInventory(InventoryComponent inventory, object source)
        {
            InventoryComponent = inventory;
        }

        public virtual void OnRemovedFromInventory(InventoryComponent inventory)
        {
            InventoryComponent = null;
        }

        public override void RefreshTags()
        {
            base.RefreshTags();

            // Do not try to initialize the controller before visuals are spawned
            if (VisualRoot == null) { return; }

            // Do not show highlight for dummy characters.
            if (IsDummyItem) { return; }

            // A missing SharedData component, or an item tagged with the no-highlight tag, leaves
            // the highlight controller unset.
            SharedGameTagsDataDef sharedGameTags = GameUtl.GameComponent<SharedData>()?.SharedGameTags;
            // Do not add highlight controller for items with 'no highlight' tag.
            if (sharedGameTags == null || OwnTags.Contains(sharedGameTags.NoHighlightTag)) { return; }
            // The controller already on the visual root is reused, so repeated refreshes create
            // and Init it only once per visual root.
            HighlightController = VisualRoot.gameObject.GetComponent<HighlightControllerComponent>();
            if (HighlightController == null)
            {
                HighlightController = VisualRoot.gameObject.AddComponent<HighlightControllerComponent>();
                HighlightController.Init(this);
            }

            // Customization runs only with an addons manager. Each color tag among the merged
            // addon tags is matched against the palette, each pattern tag is applied, and
            // everything is committed between StartCustomization and ApplyCustomization.
            AddonsManager addonsManager = this.GetAddonsManager();
            if (addonsManager != null)
            {
                HumanCustomizationDef humanCustomizationDef = sharedGameTags.HumanCustomization;

                HighlightController.StartCustomization();
                foreach (GameTagDef gameTags in addonsManager.MergeWithAddonsTags)
                {
                    CustomizationColorTagDef colorTag = gameTags as CustomizationColorTagDef;
                    if (colorTag != null)
                    {
                        Color color = humanCustomizationDef.CustomizationPaletteDef.MatchColor(colorTag);
                        HighlightController.CustomizeColor(colorTag.ShaderParamName, color);
                    }

                    CustomizationPatternTagDef patternTag = gameTags as CustomizationPatternTagDef;
                    if (patternTag != null)
                    {
                        HighlightController.CustomizePattern(patternTag);
                    }
                }
                HighlightController.ApplyCustomization();
            }
        }

        /// <summary>
        /// Overrides are reset on every change with a visual root. The event forwarder and the clip
        /// overrides are added only when the root carries an Animator.
        /// </summary>
        protected virtual void OnVisualsChanged()
        {
            if (VisualRoot == null) { return; }
            SideAnimator = VisualRoot.GetComponent<Animator>();
            SideAnimatorOverrides = null;
            if (SideAnimator != null)
            {
                VisualRoot.gameObject.AddComponent<AnimEventForwarder>();
                // Whether the animator keeps its controller state while disabled follows
                // AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled.
                SideAnimator.keepAnimatorControllerStateOnDisable = AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled;
                SideAnimatorOverrides = AnimatorClipOverrides.CreateAnimatorClipOverrides(SideAnimator);
            }
        }

        protected void OnGameTagsChanged()
        {
            if (HighlightController != null)
            {
                HighlightController.RefreshMaterialsState(this);
            }
        }

        /// <summary>
        /// Returns false when no controller has been created yet, for example before visuals exist
        /// or for dummy items.
        /// </summary>
        public virtual bool Highlight(bool highlight, bool friendly, bool ability)
        {
            return HighlightController != null && HighlightController.Highlight(highlight, friendly, ability);
        }

        public void SetSpecialShader(Shader shader)
        {
            if (HighlightController != null)
            {
                HighlightController.SetSpecialShader(shader);
            }
        }

        /// <summary>
        /// Lazily yields every non-particle renderer on each owned transform, in transform order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Renderer> GetHighlightableRenderers()
        {
            foreach (Transform ownedTransform in OwnedTransforms)
            {
                Renderer[] components = ownedTransform.GetComponents<Renderer>();
                foreach (Renderer renderer in components)
                {
                    // Do not apply changes to particle renderers.
                    if (renderer is ParticleSystemRenderer) { continue; }
                    yield return renderer;
                }
            }
        }

        /// <summary>
        /// Checks the full GameTags. The no-highlight check in RefreshTags looks only at OwnTags.
        /// </summary>
        public bool HasHighlightGameTag(GameTagDef gameTag)
        {
            return GameTags.Contains(gameTag);
        }
    }
}
