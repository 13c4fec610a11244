/*
 * Checks cartridge loading, from the file table through to what is parsed out of the files. Each
 * test builds a RomImage, whose open writes the tag row, file table and name table to a temporary
 * file and parses it through ZModule. The test then checks the files the project reports by name,
 * virtual range and bytes. Later tests check what the loader finds inside them: scenes by their
 * first op, a scene's map through its segment-mapped map list, and overlays placed at running
 * addresses with relocation markers. The last test checks instruction text.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZViewer;

namespace ZViewer.Tests
{
    public class RomTests
    {
        [Fact]
        public void openingRomNamesFilesWithTheirBytes()
        {
            var first = RomImage.hex("01 02 03 04 05 06 07 08 09 0a");
            var second = RomImage.hex("11 12 13 14 15 16 17 18 19 1a 1b 1c");
            var project = new RomImage()
                .addRaw("first_file", first, 0x1000)
                .addRaw("second_file", second, 0x2000)
                .open();

            var files = project.getAll<ZFile>().ToList();
            // Names come from the name table in record order, one per loaded record.
            Assert.Equal(new[] { "first_file", "second_file" }, files.Select(f => f.name));
            Assert.Equal(first, RomImage.bytesOf(files[0]));
            Assert.Equal(second, RomImage.bytesOf(files[1]));
        }

        [Fact]
        public void compressedRecordDecodesToItsVirtualRange()
        {
            // Flags 1110 0100: three literals, an overlapping back-reference (length nibble 5
            // gives 7 bytes, offset 2 copies from 3 back), a long copy (nibble 0, extra byte 2
            // gives 20 bytes, offset 0 repeats the last byte), then a literal.
            var stream = RomImage.hex("e4 41 42 43 50 02 00 00 02 5a");
            var expected = System.Text.Encoding.ASCII.GetBytes("ABCABCABCA" + new string('A', 20) + "Z");
            var project = new RomImage()
                .addRaw("raw_file", RomImage.hex("01 02 03 04 05 06 07 08 09"), 0x1000)
                .addCompressed("packed_file", stream, 0x8000, 0x8000 + (uint)expected.Length)
                .open();

            // Files are looked up by virtual range. 3 literals, 7 copied, 20 copied and 1 literal
            // make 31 bytes, so the range runs from 0x8000 to 0x801f.
            var file = project.rom.getFile(0x8000, 0x8000 + (uint)expected.Length).forced;
            Assert.Equal("packed_file", file.name);
            Assert.Equal(expected, RomImage.bytesOf(file));
        }

        [Fact]
        public void fileTableRules()
        {
            var raw = RomImage.hex("01 02 03 04 05 06 07 08 09 0a 0b");
            // The all-ones record is skipped without taking a name, so the next record still gets
            // raw_file. The all-zero record ends the table, so after_end is never loaded even
            // though its bytes and name are written.
            var project = new RomImage()
                .addRecord(null, 0x100, 0x200, 0xffffffff, 0xffffffff)
                .addRaw("raw_file", raw, 0x3000)
                .addRecord(null, 0, 0, 0, 0)
                .addRaw("after_end", raw, 0x4000)
                .open();

            var file = project.rom.getFile(0x3000, 0x3000 + (uint)raw.Length).forced;
            Assert.Equal("raw_file", file.name);
            Assert.Equal(raw, RomImage.bytesOf(file));
            Assert.Equal(new[] { "raw_file" }, project.getAll<ZFile>().Select(f => f.name));
        }

        [Fact]
        public void scenesAreFoundByTheirHeaders()
        {
            // object_file has the same layout as scene_plain but begins with op 16 instead of 15,
            // and that alone keeps it out of the scene list.
            var project = new RomImage()
                .addRaw("scene_plain", RomImage.hex("15 01 00 00 00 00 00 00  14 00 00 00 00 00 00 00"), 0x1000)
                // The alternate header: a sub-map op whose record holds two null pointers.
                .addRaw("scene_alternate", RomImage.hex(
                    "18 00 00 00 02 00 00 18  15 01 00 00 00 00 00 00  14 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00"), 0x2000)
                .addRaw("object_file", RomImage.hex("16 01 00 00 00 00 00 00  14 00 00 00 00 00 00 00"), 0x3000)
                .addRaw("other_file", RomImage.hex("01 02 03 04 05 06 07 08  09 0a 0b 0c"), 0x4000)
                .open();

            Assert.Equal(new[] { "scene_plain", "scene_alternate" }, project.getAll<ZScene>().Select(s => s.name));
        }

        [Fact]
        public void sceneMapListReachesItsMap()
        {
            // The map: an actor list through segment 3, then the end op; the actor follows.
            var map = RomImage.hex(
                "01 01 00 00 03 00 00 10  14 00 00 00 00 00 00 00  00 2a 00 01 00 02 00 03  00 00 00 00 00 00 00 00");
            uint mapStart = 0x9000, mapEnd = 0x9000 + (uint)map.Length;
            // Scene ops: header 15, map list 04 with one entry at segment 2 offset 0x20, an op 77
            // the parser does not know, then end 14.
            var scene = RomImage.hex(
                "15 01 00 00 00 00 00 00  04 01 00 00 02 00 00 20  77 66 55 44 33 22 11 00  14 00 00 00 00 00 00 00");
            // Eight more bytes give the map list entry at 0x20 room for the map's start and end
            // words written next.
            scene = scene.Concat(new byte[8]).ToArray();
            RomImage.writeWord(scene, 0x20, mapStart);
            RomImage.writeWord(scene, 0x24, mapEnd);

            var project = new RomImage()
                .addRaw("scene_file", scene, 0x1000)
                .addRaw("map_file", map, mapStart)
                .open();

            var parsed = project.getAll<ZScene>().Single();
            Assert.Equal(new[] { typeof(ZUnknownMapOp), typeof(ZMapListOp), typeof(ZUnknownMapOp), typeof(ZEndMapOp) },
                parsed.ops.Select(op => op.GetType()));

            var mapFile = project.rom.getFile(mapStart, mapEnd).forced;
            // The map file sees the scene on segment 2, which the map list address used, and
            // itself on segment 3, which its actor list uses.
            Assert.Same(RomImage.findFile(project, "scene_file"), mapFile.findSegment(2));
            Assert.Same(mapFile, mapFile.findSegment(3));

            var parsedMap = parsed.ops.OfType<ZMapListOp>().Single().maps.Single();
            Assert.IsType<ZMap>(parsedMap);
            Assert.Equal("map_file", parsedMap.name);
            var actor = parsedMap.ops.OfType<ZActorListOp>().Single().actors.Single();
            Assert.Equal(0x2a, actor.id);
            // The actor row reads id 0x002a then x 1, y 2, z 3, so posZ is 3.
            Assert.Equal(3, actor.posZ);
        }

        [Fact]
        public void overlaysGetRunningBasesAndRelocationMarkers()
        {
            // Code: a nop, a jal to 0x80800018, then lui/addiu building 0x8080001c, and lui/addiu
            // building 0x80809000 from a negative low half; data: a pointer to 0x80800010 at data
            // offset 4, and room up to 0x9000.
            var data = new uint[0x2400];
            data[1] = 0x80800010;
            // A relocation word holds the section in its top two bits (2 data, 1 code), the MIPS
            // type next (2 word, 4 jump, 5 high half, 6 low half) and the section offset below. So
            // 0x82000004 is the data word at data offset 4, which is file offset 0x24.
            var first = RomImage.overlay(
                new uint[] { 0, 0x0c200006, 0x3c018080, 0x2421001c, 0x3c018081, 0x24219000, 0, 0 },
                data,
                0x40,
                0x82000004, 0x44000004, 0x45000008, 0x4600000c, 0x45000010, 0x46000014);
            // The second overlay sits right after the first in memory: its base is 0x80800000 plus
            // the first's file length and 0x40 zero-initialized bytes. not_code is no overlay, so
            // it takes no space.
            uint secondBase = (uint)first.Length + 0x40;
            // Data: a pointer to its own offset 8, and one below its base.
            var second = RomImage.overlay(
                new uint[] { 0, 0, 0, 0 },
                new uint[] { 0x80800000 + secondBase + 8, 0x80800004 },
                0,
                0x82000000, 0x82000004);

            var project = new RomImage()
                .addRaw("ovl_first", first, 0x1000)
                .addRaw("not_code", RomImage.hex("01 02 03 04 05 06 07 08 09"), 0x10000)
                .addRaw("ovl_second", second, 0x18000)
                .open();

            var codeFiles = project.getAll<ZCodeFile>().ToList();
            Assert.Equal(new[] { "ovl_first", "ovl_second" }, codeFiles.Select(c => c.name));
            // expandedSize adds the trailer's 0x40 zero-initialized bytes to the file length.
            Assert.Equal(first.Length + 0x40, codeFiles[0].expandedSize);
            // Eight instructions match the 0x20 code size in the trailer; the data after the code
            // is not disassembled.
            Assert.Equal(8, codeFiles[0].assembly.instructions.Count());

            // Traced targets: the data word at 0x24 holds 0x80800010, file offset 0x10 once the
            // base is taken off. jal 0x0c200006 targets 0x200006 times 4, which is 0x800018. lui
            // 0x8081 with addiu 0x9000, sign-extended to -0x7000, gives 0x80809000. The second
            // segment marker sits at 0x20 plus the 0x9000 data bytes.
            Assert.Equal(new Dictionary<int, string>
            {
                { 0x20, "First Data Segment" },
                { 0x9020, "Second Data Segment" },
                { 0x24, "relocation to 80800010" },
                { 0x10, "target of relocation at offset 00000024" },
                { 0x04, "relocation to 00800018" },
                { 0x18, "target of relocation at offset 00000004" },
                { 0x0c, "relocation to 8080001c" },
                { 0x1c, "target of relocation at offset 0000000c" },
                { 0x14, "relocation to 80809000" },
                { 0x9000, "target of relocation at offset 00000014" },
            }, RomImage.markers(RomImage.findFile(project, "ovl_first")));

            var secondMarkers = RomImage.markers(RomImage.findFile(project, "ovl_second"));
            // Its data starts after 0x10 bytes of code, and its first word points at base plus 8,
            // which is marked as a target. 0x80800004 lies below this overlay's base, so it gets
            // no target marker.
            Assert.Equal("target of relocation at offset 00000010", secondMarkers[8]);
            Assert.Single(secondMarkers.Values, c => c.StartsWith("target"));
        }

        [Fact]
        public void instructionText()
        {
            // jal's 26-bit field 0x100 shifted left by 2 gives 0x400.
            Assert.Equal("jal 0x00000400", new ZInstruction(0x0c000100).ToString());
            // rs 1, rt 2, rd 3 and function 0x21, addu, written destination first.
            Assert.Equal("$r3 = addu $r1 $r2", new ZInstruction(0x00221821).ToString());
            // The 16-bit immediate is shown raw and, sign-extended, as -1.
            Assert.Equal("$r1 = addiu $r2 0xffff (-1)", new ZInstruction(0x2441ffff).ToString());
            // Loads and stores show base register 29 plus the offset in brackets; a store has no
            // destination on the left.
            Assert.Equal("$r4 = lw [$r29 + 0x0010]", new ZInstruction(0x8fa40010).ToString());
            Assert.Equal("sw $r31 [$r29 + 0x0014]", new ZInstruction(0xafbf0014).ToString());
            Assert.Equal("nop", new ZInstruction(0).ToString());
            // 0x60000000 is 1610612736 in decimal, so the fallback text ends with the whole
            // instruction word.
            var unknown = new ZInstruction(0x60000000).ToString();
            Assert.StartsWith("unknown(", unknown);
            Assert.EndsWith(" : 1610612736", unknown);
        }
    }
}
