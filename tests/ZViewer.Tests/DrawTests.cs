/*
 * Exercises the display-list renderer, the texture decoder, the display-list scan and the tree
 * view's parse menus against hand-built bytes. Each test builds a ZProject, either from hex text
 * through RomImage.file or as a whole cartridge through RomImage.open. It then maps segments onto
 * files, parses content through a ZCursor, and either draws it into a ZDrawState or inspects
 * spans, decoded bytes or parsed fields. Drawing and texture loading run inside a GlContext, and
 * the decoded RGBA bytes are read from a private field by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZViewer;

namespace ZViewer.Tests
{
    public class DrawTests
    {
        [Fact]
        public void texturedSceneDrawsWithADrawContext()
        {
            // The map is stored at virtual 0x9000, and the scene's map list holds that same start
            // and end pair, which is how the scene reaches map_file.
            var map = RomImage.texturedMap();
            uint mapStart = 0x9000, mapEnd = 0x9000 + (uint)map.Length;
            var project = new RomImage()
                .addRaw("scene_file", RomImage.scene(mapStart, mapEnd), 0x1000)
                .addRaw("map_file", map, mapStart)
                .open();

            // The map's display list loads a texture while it draws, so the context must be
            // current here. The decoded bytes checked next are those of the 2x2 image at map
            // offset 0xc0.
            using (new GlContext())
                project.getAll<ZScene>().Single().draw(new ZDrawContext());

            var image = project.getAll<ZImage>().Single();
            // The texels at 0xc0 are RGBA 5551 with the alpha bit set: f801 is red, 07c1 green,
            // 003f blue and ffff white, which gives these four opaque quads.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255 }, rgba(image));
        }

        static byte[] rgba(ZImage image)
        {
            // GetField returns null if the private field is renamed, so the tests then fail with a
            // null reference rather than a clear message.
            return (byte[])typeof(ZImage).GetField("_rgbaBytes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(image);
        }

        /// <summary>
        /// Parses a display list at an offset of a file that is also segment 6.
        /// </summary>
        static ZDisplayList displayList(ZProject project, ZFile file, int offset)
        {
            // Mapping the file onto segment 6 of itself lets the list's 06xxxxxx addresses resolve
            // to offsets inside the same file.
            file.addSegmentMapping(6, file);
            return project.getContent<ZDisplayList>(new ZCursor(project, file, 0x99, offset));
        }

        [Fact]
        public void displayListOpsDrawIntoTheState()
        {
            var project = new ZProject();
            var file = RomImage.file("dl", project, RomImage.hex(
                // Two vertices ending at slot 5; a 05, 06, 05 run; geometry mode; end.
                "01 00 20 0a 06 00 00 40  05 00 02 04 00 00 00 00" +
                "06 00 02 04 00 06 08 0a  05 02 04 06 00 00 00 00" +
                "d9 ff fd fe 00 02 02 00  df 00 00 00 00 00 00 00" +
                // Past the end op: never parsed.
                "01 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00" +
                "00 07 00 08 00 09 00 00  00 00 00 00 00 00 00 00" +
                "00 0a 00 0b 00 0c 00 00  00 00 00 00 00 00 00 00"));
            // The vertex op's address 06000040 points past the end op, at the rows holding x 7, y
            // 8, z 9 and x 10, y 11, z 12.
            var list = displayList(project, file, 0);

            // The 05, 06, 05 run merges into one draw.triangles op whose children are the
            // triangles. Each index byte is halved, so 00 02 04 reads 0 1 2 and 02 04 06 reads 1 2
            // 3.
            Assert.Equal(new[] { "load.vertices count:2 end:5", "draw.triangles", "geometry.mode and:fffdfe or:020200", "end" },
                list.ops.Select(op => op.label));
            Assert.Equal(new[] { "0 1 2", "0 1 2", "3 4 5", "1 2 3" },
                list.ops.ElementAt(1).children.Select(t => t.label));

            var state = new ZDrawState(new ZDrawContext());
            // Six blank vertices fill slots 0 to 5, so the asserts below can tell which slots the
            // load wrote.
            state.vertices = Enumerable.Repeat(new ZVertex(), 6).ToList();
            using (new GlContext())
                list.draw(state);

            // The load fills slots from end minus count, 5 - 2 = 3. The first row (x 7) lands in
            // slot 3 and the second (x 10, z 12) in slot 4, and slot 5 stays blank.
            Assert.Equal(new short[] { 0, 0, 0, 7, 10, 0 }, state.vertices.Select(v => v.x));
            Assert.Equal(12, state.vertices[4].z);
            // The AND mask clears depth test and back-face culling, then the OR mask sets culling
            // and lighting again.
            Assert.False(state.enableDepthTest);
            Assert.True(state.enableCullBackFaces);
            Assert.True(state.enableLighting);
        }

        [Fact]
        public void textureOpsBindTheImageToTheTileSlot()
        {
            var project = new ZProject();
            var file = RomImage.file("map", project, RomImage.texturedMap());
            // The map's display list addresses its texels and vertices through segment 3, here the
            // file itself.
            file.addSegmentMapping(3, file);
            var state = new ZDrawState(new ZDrawContext());
            // Only the first five ops run: set image, tile 7, load block, tile 0 and tile size.
            // The texture op after them is never drawn.
            foreach (var op in displayList(project, file, 0x30).ops.Take(5))
                op.draw(state);

            Assert.Same(file, state.tmemImageOptions[5].dataCursor.file);
            Assert.Equal(0xc0, state.tmemImageOptions[5].dataCursor.offset);
            // Nothing was loaded at slot 0, so its cursor is still null.
            Assert.True(state.tmemImageOptions[0].dataCursor.isNull);

            using (new GlContext())
                Assert.NotEqual(0u, state.loadTexture(state.setTileOptions[0], state.setTileSizes[0]));
            Assert.Equal((1.0f / 32.0f) / 2, state.textureScaleS);
            Assert.Equal((1.0f / 32.0f) / 2, state.textureScaleT);
            // 16 bytes are 2x2 texels of four RGBA bytes each.
            Assert.Equal(16, rgba(project.getAll<ZImage>().Single()).Length);

            // A tile in the upper half of tmem, where palettes go, binds its own slot.
            var palette = RomImage.file("palette", project, RomImage.hex(
                "fd 10 00 00 06 00 00 00  f5 10 01 00 07 00 00 00  f3 00 00 00 07 00 00 00  df 00 00 00 00 00 00 00"));
            // The f5 word's low bits give tmem 0x100 for tile 7, so the palette file's own image
            // lands in slot 0x100.
            foreach (var op in displayList(project, palette, 0).ops)
                op.draw(state);
            Assert.Same(palette, state.tmemImageOptions[0x100].dataCursor.file);
        }

        [Fact]
        public void callOpDrawsItsCallee()
        {
            var project = new ZProject();
            // The de op calls segment 6 offset 0x10, where a one-vertex load from 0x20 (x 5) ends
            // with its own df. The caller's df at 0x08 then ends the outer list.
            var file = RomImage.file("dl", project, RomImage.hex(
                "de 00 00 00 06 00 00 10  df 00 00 00 00 00 00 00" +
                "01 00 10 02 06 00 00 20  df 00 00 00 00 00 00 00" +
                "00 05 00 00 00 00 00 00  00 00 00 00 00 00 00 00"));
            var state = new ZDrawState(new ZDrawContext());

            using (new GlContext())
                displayList(project, file, 0).draw(state);

            // The x of 5 exists only in the callee's vertex at 0x20, so it shows the call was
            // followed.
            Assert.Equal(5, state.vertices.Single().x);
        }

        /// <summary>
        /// sizeShift sets the texel size as 4 bits shifted left by it: 0 is 4-bit, 1 is 8-bit, 2 is
        /// 16-bit and 3 is 32-bit, as the cases below use. Pitch is a row's byte length in the
        /// source.
        /// </summary>
        static byte[] decode(ZImageFormat format, int sizeShift, int width, int height, int pitch, string bytes, ZPalette palette = null)
        {
            var project = new ZProject();
            var file = RomImage.file("image", project, RomImage.hex(bytes));
            var desc = new ZImage.Desc { format = format, sizeShift = sizeShift, width = width, height = height, pitch = pitch, palette = palette };
            return rgba(project.getContent<ZImage, ZImage.Desc>(new ZCursor(project, file, 0x99, 0), desc));
        }

        [Fact]
        public void imageFormatsDecodeToRgba()
        {
            // 16-bit RGBA is 5551: f801 gives opaque red, while 003e has the blue bits set but
            // alpha bit 0, so its alpha is 0.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 0, 255, 0 }, decode(ZImageFormat.RGBA, 2, 2, 1, 4, "f8 01 00 3e"));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, decode(ZImageFormat.RGBA, 3, 1, 1, 4, "11 22 33 44"));
            // Each IA nibble decodes as two intensity bits then two alpha bits, 85 per step: 9 is
            // 10 01, giving 170 and 85, and e is 11 10, giving 255 and 170.
            Assert.Equal(new byte[] { 170, 170, 170, 85, 255, 255, 255, 170 }, decode(ZImageFormat.IA, 0, 2, 1, 1, "9e"));
            // In 8-bit IA the high nibble is intensity and the low one alpha, each times 17: 8
            // gives 136 and f gives 255.
            Assert.Equal(new byte[] { 136, 136, 136, 255 }, decode(ZImageFormat.IA, 1, 1, 1, 1, "8f"));
            Assert.Equal(new byte[] { 0x40, 0x40, 0x40, 0x80 }, decode(ZImageFormat.IA, 2, 1, 1, 2, "40 80"));
            // Intensity formats copy the value into alpha too, so the 0 nibble gives a fully
            // transparent black texel.
            Assert.Equal(new byte[] { 255, 255, 255, 255, 0, 0, 0, 0 }, decode(ZImageFormat.I, 0, 2, 1, 1, "f0"));
            Assert.Equal(new byte[] { 0x7b, 0x7b, 0x7b, 0x7b }, decode(ZImageFormat.I, 1, 1, 1, 1, "7b"));

            // Palette entries are RGBA 5551: 1 is red, 2 is blue, 15 is green.
            var project = new ZProject();
            var paletteFile = RomImage.file("palette", project, RomImage.hex(
                "00 00 f8 01 00 3f 00 00  00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00  00 00 00 00 00 00 07 c1"));
            var palette = project.getContent<ZPalette, ZPalette.Desc>(
                new ZCursor(project, paletteFile, 0x99, 0), new ZPalette.Desc { entryCount = 16 });
            // 4-bit CI reads one palette index per nibble: 1f gives entry 1 (red) then entry 15
            // (green).
            Assert.Equal(new byte[] { 255, 0, 0, 255, 0, 255, 0, 255 }, decode(ZImageFormat.CI, 0, 2, 1, 1, "1f", palette));
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, decode(ZImageFormat.CI, 1, 1, 1, 1, "02", palette));

            // An unsupported pair gives opaque red.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, decode(ZImageFormat.YUV, 2, 1, 1, 2, "12 34"));
            // The pitch skips the bytes a row does not use.
            Assert.Equal(new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4 },
                decode(ZImageFormat.I, 1, 2, 2, 4, "01 02 ee ee 03 04 ee ee"));
        }

        [Fact]
        public void scanFindsAlignedPipeSyncLists()
        {
            var project = new ZProject();
            var file = RomImage.file("object", project, RomImage.hex(
                "e7 00 00 00 00 00 00 00  df 00 00 00 00 00 00 00" +
                "e7 00 00 00 00 00 00 00  df 00 00 00 00 00 00 00" +
                "00 00 00 00 e7 00 00 00  00 00 00 00 df 00 00 00" +
                "e7 00 00 00 00 00 00 01  df 00 00 00 00 00 00 00"));

            // Only the lists at 0x00 and 0x10 are taken: the e7 at 0x24 is off the 8-byte op grid,
            // and the one at 0x30 has a nonzero second word. The scan also maps the file onto
            // segment 6.
            new ZScanForDisplayLists(project, file);

            Assert.Equal(new[] { 0x00, 0x10 }, file.spans.Where(s => s.content is ZDisplayList).Select(s => s.start));
            Assert.Same(file, file.findSegment(6));
        }

        /// <summary>
        /// Clicks one of the tree's file menu items and answers each offset dialog that it shows
        /// with the next text, pressing OK; a null answer closes the dialog instead.
        /// </summary>
        static void clickFileMenuItem(ZTreeView tree, string itemMethod, ZFile file, params string[] answers)
        {
            // The private factory builds this file's menu item, and clicking that item shows the
            // offset dialog.
            var item = (MenuItem)typeof(ZTreeView).GetMethod(itemMethod, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { file });
            int answered = 0;
            // A Forms timer ticks through the message loop, and the modal dialog's own loop keeps
            // pumping it. That lets the handler answer the dialog while PerformClick is still
            // blocked inside it.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) => {
                var dialog = Application.OpenForms.OfType<SimpleQueryDialog>().SingleOrDefault();
                // Ticks with no dialog open, or with no answers left, do nothing.
                if (dialog == null || answered == answers.Length)
                    return;
                string answer = answers[answered++];
                if (answer == null)
                {
                    dialog.Close();
                    return;
                }
                dialog.Controls.OfType<TextBox>().Single().Text = answer;
                // A click that throws closes the dialog, so the count of answers fails, not a hang.
                try { dialog.Controls.OfType<Button>().Single().PerformClick(); }
                catch (FormatException) { dialog.Close(); }
            };
            timer.Start();
            item.PerformClick();
            // The count matches only if every answer reached a dialog; a dialog that closed early
            // leaves answers unused.
            timer.Dispose();
            Assert.Equal(answers.Length, answered);
        }

        [Fact]
        public void hierarchyThenAnimationAtOffsets()
        {
            var project = new ZProject();
            var file = RomImage.file("actor", project, RomImage.hex(
                // Hierarchy at 0x00: joints at 0x08, two of them.
                "06 00 00 08 02 00 00 00  06 00 00 10 06 00 00 1c" +
                // Joint 0 at 0x10 with child 1; joint 1 at 0x1c at x = 10.
                "00 00 00 00 00 00 01 ff  00 00 00 00 00 0a 00 00" +
                "00 00 ff ff 00 00 00 00  00 00 00 00 00 00 00 00" +
                // Animation at 0x30: 3 frames, values at 0x40, track indexes at 0x50, 2 constants.
                "00 03 00 00 06 00 00 40  06 00 00 50 00 02 00 00" +
                "00 00 40 00 00 00 00 64  00 c8 70 00 90 00 00 00" +
                "00 02 00 00 00 00 00 05  00 01 00 00 00 00 00 00  00 00 00 00 00 00 00 00"));

            // Through the tree's Actor Hierarchy... and Animation... items: a cancelled offset
            // dialog parses nothing, and text that is not hex keeps the dialog open.
            var tree = new ZTreeView(project);
            // A null answer closes the dialog, and the project must then hold no hierarchy.
            clickFileMenuItem(tree, "createParseHierarchyMenuItem", file, (string)null);
            Assert.Empty(project.getAll<ZActorHierarchy>());
            // zz is not hex, so the dialog stays open and the next tick answers 0. Had the click
            // thrown, the dialog would have closed and the answer count would fail.
            clickFileMenuItem(tree, "createParseHierarchyMenuItem", file, "zz", "0");
            var hierarchy = project.getAll<ZActorHierarchy>().Single();
            // The hierarchy at offset 0 points at segment 6 offset 8, a list of two joints at 0x10
            // and 0x1c. findJoints must return that same joints object.
            var joints = ZAnimation.findJoints(file);
            Assert.Same(hierarchy.joints, joints);
            Assert.Equal(new[] { 0, 10 }, joints.joints.Select(j => j.x));
            clickFileMenuItem(tree, "createParseAnimationMenuItem", file, (string)null);
            Assert.Empty(project.getAll<ZAnimation>());
            clickFileMenuItem(tree, "createParseAnimationMenuItem", file, "30");
            var animation = project.getAll<ZAnimation>().Single();

            // lastFrame counts from 0, so 3 frames give 2. A track index below the constant count
            // 2 picks one constant value, and a higher one starts a run of 3 values. Track 0's
            // index 2 reads 0, 100, 200; track 4's index 1 reads 0x4000; and track 3's index 5
            // reads 0x7000, 0x9000 and 0.
            Assert.Equal(2, animation.lastFrame);
            // Track 0 is keyframed 0, 100, 200; frame 2.5 blends 200 with frame 0, and frame 4
            // wraps to frame 1.
            Assert.Equal(150, animation.getTrackTrans(0, 1.5f));
            Assert.Equal(100, animation.getTrackTrans(0, 2.5f));
            Assert.Equal(100, animation.getTrackTrans(0, 4));
            // Track 4 is the constant 0x4000, 90 degrees.
            Assert.Equal(90, animation.getTrackRot(4, 1.5f));
            // Track 3 turns from 157.5 to -157.5 degrees the shorter way, through 180.
            Assert.Equal(180, animation.getTrackRot(3, 0.5f));
        }
    }
}
