/*
 * Gives a game object its tag, layer and components from a set definition, and rebuilds such
 * objects when a save is loaded. Initialize first applies the def's tag and layer and then creates
 * every listed component through the repository on the game's object. The four transform
 * properties give the serializer the parent path and placement. The custom create method reads
 * those same values back in.
 */
using System;
using Base.Defs;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;

namespace Base.Core {
    [SerializeType]
    public sealed class ComponentSet : DefineableBehavior, Levels.SceneObjectIds.ISceneObjectIdTarget {
        public ComponentSetDef SetDef => this.Def<ComponentSetDef>();

        public override void Initialize() {
            base.Initialize();
            InitGameObject();
            InitComponents();
        }

        private void InitGameObject() {
            // An invalid tag or layer in the def leaves the object's current tag or layer
            // unchanged.
            if (SetDef.GameObjectTag.Valid) gameObject.tag = (string)SetDef.GameObjectTag;
            if(SetDef.GameObjectLayer.Valid) gameObject.layer = SetDef.GameObjectLayer.Index;
        }

        private void InitComponents() {
            var repo = GameUtl.Game().GetComponent<DefRepository>();
            foreach (var componentDef in SetDef.Components) {
                // Components are added in the order of the def's array.
                repo.Instantiate<Component>(componentDef, gameObject);
            }
        }

        /// <summary>
        /// The path is built from the scene root (null) down to the parent, so it can be found or
        /// recreated after loading.
        /// </summary>
        public string ParentTransformPath => UnityUtil.GetFindPath(null, transform.parent);
        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        public Vector3 LocalScale => transform.localScale;

        [SerializeCustomCreate]
        private static ComponentSet CreateComponentSet(SerializedObjectData serObj, BaseDef BaseDef, string ParentTransformPath, Vector3 Position, Quaternion Rotation, Vector3 LocalScale) {
            var componentSet = serObj.Serializer.GetContext<SerializationComponent>().Repo.Instantiate<ComponentSet>(BaseDef);
            // Missing parents along the path are created; a null result leaves the set at the
            // scene root.
            var parentTransform = UnityUtil.FindOrCreateTransform(null, ParentTransformPath);
            if (parentTransform != null) {
                componentSet.transform.SetParent(parentTransform);
            }
            // The parent is set first, so position and rotation land as world values while the
            // scale is relative to the new parent.
            componentSet.transform.position = Position;
            componentSet.transform.rotation = Rotation;
            componentSet.transform.localScale = LocalScale;

            return componentSet;
        }
    }
}
