/*
 * Three xUnit tests that check viewer models without opening a window. The first opens a scene
 * with two maps, checks that enabling one node raises invalidated once, and checks that drawing
 * parses graphics only for the enabled map. The second builds a ZActorUI without its constructor,
 * sets its fields by reflection and checks the hierarchy found past 64KB. The third creates code
 * files from one overlay at two bases.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;
using ZViewer;

namespace ZViewer.Tests
{
    public class ProjectWindowTests
    {
        [Fact]
        public void sceneNodesDrawOnlyTheEnabledMap()
        {
            var map = RomImage.texturedMap();
            uint size = (uint)map.Length;
            // Both map records use the same bytes. The scene's two ranges are the virtual ranges
            // of those records, so each list entry resolves to its own map file.
            var project = new RomImage()
                .addRaw("scene_file", RomImage.scene(0x9000, 0x9000 + size, 0xa000, 0xa000 + size), 0x1000)
                .addRaw("map_one", map, 0x9000)
                .addRaw("map_two", map, 0xa000)
                .open();

            // As SceneContentViewFactory makes it; the factory is not used by the model.
            var sceneUI = new ZSceneUI(null, project.getAll<ZScene>().Single());
            var nodes = sceneUI.nodes.ToList();
            Assert.Equal(new[] { "map_one", "map_two" }, nodes.Select(n => n.name));
            // Nodes start disabled, so only the node switched on below should draw.
            Assert.All(nodes, n => Assert.False(n.enabled));

            int invalidated = 0;
            sceneUI.invalidated += () => invalidated++;
            nodes[1].enabled = true;
            // One assignment to enabled raises invalidated exactly once.
            Assert.Equal(1, invalidated);

            using (new GlContext())
                ((IZDrawable)sceneUI).draw(new ZDrawContext());

            // A map's graphics are parsed when it is first drawn.
            Assert.Null(RomImage.findFile(project, "map_one").findSpanOfType<ZMapGraphicsOp.Graphics>());
            Assert.NotNull(RomImage.findFile(project, "map_two").findSpanOfType<ZMapGraphicsOp.Graphics>());
        }

        [Fact]
        public void actorScanParsesAHierarchyPast64KB()
        {
            // At 0x10000 of the actor's file: a hierarchy of one joint at x = 5.
            var bytes = new byte[0x10018];
            // The scan address is 0x06010000. The expected name carries offset 0x00010000, where
            // these bytes are copied.
            RomImage.hex("06 01 00 08 01 00 00 00  06 01 00 0c 00 05 00 00  00 00 ff ff 00 00 00 00").CopyTo(bytes, 0x10000);
            var project = new ZProject();
            var file = RomImage.file("actor", project, bytes);
            var actor = new ZCompositeActor();
            ((ICollection<ZFile>)actor.hierarchyFiles).Add(file);

            // ZActorUI's commands need WPF, so its scan runs on a model made without its constructor.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The constructor is skipped, so _project and _actor must be set by reflection before
            // scanHierarchy runs.
            var actorUI = FormatterServices.GetUninitializedObject(typeof(ZActorUI));
            typeof(ZActorUI).GetField("_project", flags).SetValue(actorUI, project);
            typeof(ZActorUI).GetField("_actor", flags).SetValue(actorUI, actor);
            typeof(ZActorUI).GetMethod("scanHierarchy", flags).Invoke(actorUI, new object[] { 0x06010000u });

            var hierarchy = actor.hierarchies.Single();
            Assert.Equal("actor@0x00010000", hierarchy.name);
            Assert.Equal(5, hierarchy.joints.joints.Single().x);
        }

        [Fact]
        public void crunchingAtTwoBasesGivesTwoCodeFiles()
        {
            // A data pointer to offset 0x0c of the overlay when it sits at base 0x100.
            var project = new ZProject();
            // The code is two words at offsets 0 and 4, so the data word sits at offset 8. That is
            // the relocation offset named in the marker checked below.
            var file = RomImage.file("ovl_crunched", project, RomImage.overlay(
                new uint[] { 0, 0 }, new uint[] { 0x8080010c }, 0, 0x82000000));

            var atZero = ZCodeFile.create(project, file, 0);
            // At base 0, no relocation target marker is added.
            Assert.DoesNotContain(RomImage.markers(file).Values, c => c.StartsWith("target"));

            var atBase = ZCodeFile.create(project, file, 0x100);
            // A second base creates a second ZCodeFile for the same file, and its target marker
            // lands at 0x0c.
            Assert.NotSame(atZero, atBase);
            Assert.Equal(2, project.getAll<ZCodeFile>().Count());
            Assert.Equal("target of relocation at offset 00000008", RomImage.markers(file)[0x0c]);
        }
    }
}
