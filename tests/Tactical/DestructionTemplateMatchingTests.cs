/*
 * Checks DestructionTemplateMatching's thickness classes and two ObstructFader behaviours on
 * objects built in the test. Classify makes a wall whose mesh carries only bounds, sets its local
 * scale and returns the class that GetThicknessAndMeshName gives. The fader tests show that a wall
 * hidden with the solid material and then hidden plainly gets its own material and layer back when
 * shown, and that a wall with no parent takes its element type from its name.
 */
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels.Destruction;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class DestructionTemplateMatchingTests
    {
        [Fact]
        public void ClassifiesThicknessByTheScaledMeshEdges()
        {
            Assert.Equal(ThicknessMatch.Thin, Classify(new Vector3(3f, 2f, 0.2f), Vector3.one, false));
            Assert.Equal(ThicknessMatch.Medium, Classify(new Vector3(1f, 1f, 0.5f), Vector3.one, false));
            Assert.Equal(ThicknessMatch.Thick, Classify(new Vector3(3f, 2f, 0.5f), Vector3.one, false));
            // A 3 by 3 by 3 mesh at scale 1 is the largest class here.
            Assert.Equal(ThicknessMatch.Awesome, Classify(new Vector3(3f, 3f, 3f), Vector3.one, false));
            // The scale counts: a 0.3 edge doubled is no longer thin.
            Assert.Equal(ThicknessMatch.Medium, Classify(new Vector3(0.3f, 0.5f, 0.5f), new Vector3(2f, 2f, 2f), false));
            // Hulks know only thin and thick.
            Assert.Equal(ThicknessMatch.Thick, Classify(new Vector3(3f, 3f, 3f), Vector3.one, true));
            // A component that was never matched reports Ignored.
            Assert.Equal(ThicknessMatch.Ignored, new GameObject().AddComponent<DestructionTemplateMatching>().Thickness);
        }

        [Fact]
        public void AWallHiddenSolidThenHiddenPlainlyGetsItsOwnMaterialAndLayerBackWhenShown()
        {
            Material own = new Material(Shader.Find("Standard"));
            // The static solid material is replaced with a new one, so the test can recognise it
            // by reference.
            ObstructFader.SolidMaterialAboveAllHostile = new Material(Shader.Find("Standard"));
            GameObject wall = new GameObject("Wall") { layer = UnityLayers.WallsHumanoid.Index };
            // The wall gets a parent so that its type does not come from its name, the case the
            // last test covers.
            wall.transform.SetParent(new GameObject("Building").transform);
            Renderer renderer = wall.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { own };
            ObstructFader fader = wall.AddComponent<ObstructFader>();
            // Init must run before Hide or Show are called.
            fader.Init();
            // A frame gives the fader a time step, so each call below applies its state at once.
            EngineLoop.RunFrame(0.1f);

            fader.HideWithSolidShader(hostile: true, useFactions: true);
            Assert.Same(ObstructFader.SolidMaterialAboveAllHostile, renderer.sharedMaterials[0]);
            // Hide is called on top of the solid hide; the Show that follows must still restore
            // the wall's own material, not the solid one.
            fader.Hide();
            fader.Show();
            Assert.Same(own, renderer.sharedMaterials[0]);
            // The layer comes back as well, not only the material.
            Assert.Equal(UnityLayers.WallsHumanoid.Index, wall.layer);
        }

        [Fact]
        public void AFaderOnAnObjectWithNoParentTakesItsTypeFromTheName()
        {
            GameObject wall = new GameObject("GEN_WALL_01");
            wall.AddComponent<MeshRenderer>();
            ObstructFader fader = wall.AddComponent<ObstructFader>();

            fader.Init();
            // Init succeeds on an object with no parent.
            Assert.True(fader.IsInitialized());
            // The GEN_WALL name alone yields both flags.
            Assert.Equal(StructureElementType.NamedWall | StructureElementType.GenWall, fader.Privates.ElementType);
        }

        private static ThicknessMatch Classify(Vector3 size, Vector3 scale, bool isHulk)
        {
            // A new object is built on each call, so the scale and mesh of one case never carry
            // into the next.
            GameObject wall = new GameObject("wall");
            wall.transform.localScale = scale;
            // The mesh has no vertices; its bounds are the size the classifier reads, multiplied
            // by the local scale.
            wall.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Wall_Mesh", bounds = new Bounds(Vector3.zero, size) };
            Renderer renderer = wall.AddComponent<MeshRenderer>();
            // The other out values are discarded; only the class and the mesh name are checked.
            ThicknessMatch thickness = DestructionTemplateMatching.GetThicknessAndMeshName(renderer, out string meshName, out _, out _, out _, isHulk);
            Assert.Equal("Wall_Mesh", meshName);
            return thickness;
        }
    }
}
