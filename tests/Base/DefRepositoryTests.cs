/*
 * Builds defs in memory, with no data files, and checks how DefRepository turns a ComponentSetDef
 * into a tagged and layered GameObject that carries its component defs, and how a def and its
 * target type map to each other.
 */
using System.Collections.Generic;
using Base.Cameras;
using Base.Cameras.CameraNodes;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Utils;
using UnityEngine;
using Xunit;

namespace Tests.Base
{
    [Collection("EngineLoop")]
    public class DefRepositoryTests
    {
        /// <summary>
        /// Sets the Guid to the name plus "-guid", so "SoldierSet" gets "SoldierSet-guid", which is
        /// the key GetDef looks up below.
        /// </summary>
        private static T Def<T>(string name) where T : BaseDef {
            var def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            def.Guid = name + "-guid";
            return def;
        }

        [Fact]
        public void AComponentSetDefBuildsItsGameObjectWithTheComponentsOfItsDefs() {
            var viewDef = Def<ViewComponentDef>("ViewDef");
            var setDef = Def<ComponentSetDef>("SoldierSet");
            setDef.GameObjectTag = new UnityTag("Decoration");
            setDef.GameObjectLayer = new UnityLayer(9);
            setDef.Components = new ObjectDef[] { viewDef };
            var repoDef = Def<DefRepositoryDef>("Repo");
            repoDef.AllDefs = new List<BaseDef> { viewDef, setDef };
            var game = new GameObject("Game") { tag = "GameController" };
            var repo = game.AddComponent<DefRepository>();
            repo.DefRepositoryDef = repoDef;

            var set = repo.Instantiate<ComponentSet>(repo.GetDef("SoldierSet-guid"));

            Assert.Same(setDef, set.BaseDef);
            Assert.Equal("SoldierSet", set.gameObject.name);
            Assert.Equal("Decoration", set.gameObject.tag);
            // UnityLayer(9) must come through as layer 9 on the built GameObject.
            Assert.Equal(9, set.gameObject.layer);
            Assert.Same(viewDef, set.GetComponent<ViewComponent>().BaseDef);
            // Both objects are destroyed so nothing is left behind for the other tests in the
            // collection.
            Object.DestroyImmediate(set.gameObject);
            Object.DestroyImmediate(game);
        }

        [Fact]
        public void DefsBuildTheirTargetTypeByAttributeOrByName() {
            var camDef = Def<ActionCamDef>("Cam");

            Assert.Equal(typeof(ActionCam), camDef.GetTargetType());
            Assert.Equal(typeof(ComponentSet), Def<ComponentSetDef>("Set").GetTargetType());
            // GetDefType maps in the other direction, from the built type back to its def type.
            Assert.Equal(typeof(ActionCamDef), BaseDef.GetDefType(typeof(ActionCam)));
            var cam = Assert.IsType<ActionCam>(DefRepository.CreateInstance(camDef));
            // InitInstance, called here with a null second argument, links the new instance back
            // to its def.
            camDef.InitInstance(cam, null);
            Assert.Same(camDef, cam.BaseDef);
        }
    }
}
