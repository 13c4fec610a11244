using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZViewer;

namespace ZViewer.Tests
{
    /// <summary>
    /// Builds a small cartridge image: the tag row that ZModule scans for, the file table three
    /// rows below it, one name per record at 0xbe80, and the files' bytes after the name table.
    /// </summary>
    class RomImage
    {
        const int TagRow = 0x20;
        const int NamesStart = 0xbe80;
        const int NamesEnd = 0x12310;

        byte[] _data = new byte[0x20000];
        List<uint[]> _records = new List<uint[]>();
        List<string> _names = new List<string>();
        int _nextData = 0x13000;

        /// <summary>
        /// A file stored as is: its record's fourth word is 0.
        /// </summary>
        public RomImage addRaw(string name, byte[] bytes, uint vStart)
        {
            int start = place(bytes);
            return addRecord(name, (uint)start, (uint)(start + bytes.Length), vStart, 0);
        }

        /// <summary>
        /// A compressed file: its physical range holds the stream, its virtual range the file.
        /// </summary>
        public RomImage addCompressed(string name, byte[] stream, uint vStart, uint vEnd)
        {
            int start = place(stream);
            return addRecord(name, (uint)start, (uint)(start + stream.Length), vStart, vEnd);
        }

        public RomImage addRecord(string name, uint start, uint end, uint vStart, uint vEnd)
        {
            _records.Add(new[] { start, end, vStart, vEnd });
            if (name != null)
                _names.Add(name);
            return this;
        }

        int place(byte[] bytes)
        {
            int start = _nextData;
            Array.Copy(bytes, 0, _data, start, bytes.Length);
            _nextData = (start + bytes.Length + 15) & ~15;
            return start;
        }

        /// <summary>
        /// Writes the image to a file and opens it as MainWindow.loadRomFile does.
        /// </summary>
        public ZProject open()
        {
            var tag = System.Text.Encoding.ASCII.GetBytes("zelda@");
            Array.Copy(tag, 0, _data, TagRow, tag.Length);

            int offset = TagRow + 3 * 16;
            foreach (var record in _records.Concat(new[] { new uint[4] }))
            {
                foreach (var word in record)
                {
                    writeWord(_data, offset, word);
                    offset += 4;
                }
            }

            offset = NamesStart;
            foreach (var name in _names)
            {
                var bytes = System.Text.Encoding.ASCII.GetBytes(name);
                Array.Copy(bytes, 0, _data, offset, bytes.Length);
                offset += (bytes.Length + 8) & ~7;
            }
            // Data follows the name table in a real image; the last name's padding ends at it.
            _data[NamesEnd] = 0xff;

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _data);
            var project = new ZProject();
            new ZModule(project).parse(new ZPhysicalBuffer(path));
            File.Delete(path);
            return project;
        }

        public static void writeWord(byte[] data, int offset, uint word)
        {
            data[offset] = (byte)(word >> 24);
            data[offset + 1] = (byte)(word >> 16);
            data[offset + 2] = (byte)(word >> 8);
            data[offset + 3] = (byte)word;
        }

        /// <summary>
        /// Bytes from hex text such as "15 00 00 00"; spaces are ignored.
        /// </summary>
        public static byte[] hex(string text)
        {
            text = text.Replace(" ", "").Replace("\n", "");
            var bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
            return bytes;
        }

        public static ZFile file(string name, ZProject project, byte[] bytes)
        {
            var file = ZFile.parseFile(project, new ZPhysicalBuffer(bytes, 0, bytes.Length));
            file.name = name;
            return file;
        }

        public static ZFile findFile(ZProject project, string name)
        {
            return project.getAll<ZFile>().Single(f => f.name == name);
        }

        public static byte[] bytesOf(ZFile file)
        {
            var bytes = new byte[file.size];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = file[i];
            return bytes;
        }

        /// <summary>
        /// A scene file: an unknown op, then one map list whose entries are the maps' virtual
        /// ranges (start, end pairs), then the end op.
        /// </summary>
        public static byte[] scene(params uint[] mapRanges)
        {
            var bytes = new byte[0x18 + mapRanges.Length * 4];
            Array.Copy(hex("15 01 00 00 00 00 00 00  04 00 00 00 02 00 00 18  14"), bytes, 17);
            bytes[9] = (byte)(mapRanges.Length / 2);
            for (int i = 0; i < mapRanges.Length; i++)
                writeWord(bytes, 0x18 + i * 4, mapRanges[i]);
            return bytes;
        }

        /// <summary>
        /// A map whose graphics op holds one display list: a 2x2 RGBA16 texture on tile 0 (loaded
        /// through tile 7, both on tmem slot 5), texturing on, three vertices and one triangle.
        /// </summary>
        public static byte[] texturedMap()
        {
            return hex(
                "0a 00 00 00 03 00 00 10  14 00 00 00 00 00 00 00" +
                "00 01 00 00 03 00 00 20  03 00 00 18 00 00 00 00" +
                "03 00 00 30 00 00 00 00  00 00 00 00 00 00 00 00" +
                "fd 10 00 01 03 00 00 c0  f5 10 00 05 07 00 00 00" +
                "f3 00 00 00 07 00 00 00  f5 10 00 05 00 00 00 00" +
                "f2 00 00 00 00 00 40 04  d7 00 00 01 ff ff ff ff" +
                "01 00 30 06 03 00 00 80  05 00 02 04 00 00 00 00" +
                "df 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00" +
                "00 00 00 00 00 00 00 00  00 00 00 00 ff 00 00 ff" +
                "00 0a 00 00 00 00 00 00  00 20 00 00 00 ff 00 ff" +
                "00 00 00 0a 00 00 00 00  00 00 00 20 00 00 ff ff" +
                "00 00 00 00 00 00 00 00  00 00 00 00 00 00 00 00" +
                "f8 01 07 c1 00 3f ff ff");
        }

        /// <summary>
        /// An overlay: code, one data segment, then the trailer of segment sizes and relocations,
        /// and last the distance from the file's end back to the trailer.
        /// </summary>
        public static byte[] overlay(uint[] code, uint[] data, uint zeroInitializedSize, params uint[] relocations)
        {
            var words = new List<uint>(code);
            words.AddRange(data);
            int trailer = words.Count;
            words.AddRange(new uint[] { (uint)code.Length * 4, (uint)data.Length * 4, 0, zeroInitializedSize });
            words.Add((uint)relocations.Length);
            words.AddRange(relocations);
            words.Add((uint)(words.Count + 1 - trailer) * 4);

            var bytes = new byte[words.Count * 4];
            for (int i = 0; i < words.Count; i++)
                writeWord(bytes, i * 4, words[i]);
            return bytes;
        }

        public static Dictionary<int, string> markers(ZFile file)
        {
            return file.spans.Where(s => s.content is ZMarker)
                .ToDictionary(s => s.start, s => ((ZMarker)s.content).comment);
        }
    }
}
