/*
 * Loads a ROM image into a list of file entries and resolves those entries by address. parse first
 * searches the image for a marker and reads the table of 16-byte records that follows it. It adds
 * one entry per usable record, decompressing the data when both of the record's ranges are set. It
 * then assigns names from a fixed name table in record order, forces every lazily parsed file to
 * scan for scenes, and creates code files for names that start with ovl_. getFile and
 * getFileBuffer look entries up by their exact start and end values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZViewer
{
  [ZViewer.ui.UILabel("ROM")]
  public class ZModule: ZNode
  {
    public ZModule(ZProject project)
    {
      _project = project;
      // The constructor registers this module as the project's rom.
      _project.rom = this;
    }

    private void parseFileTableStart(ZPhysicalBuffer buffer)
    {
      Encoding encoding = System.Text.Encoding.ASCII;
      int sizeMax = buffer.size;
      // Probes every 16 bytes, relative to the buffer's own start, for a six-byte ASCII marker.
      // The table begins three 16-byte rows after the marker's row, so a marker at 0x7430 puts the
      // table at 0x7460. If no marker is found, the method throws.
      for (int i = 0; i < sizeMax; i += 16)
      {
        byte[] bytes = buffer.getData();
        int start = buffer.getStart();
        string findZelda = encoding.GetString(bytes, start + i, 6);

        if (findZelda == "zelda@")
        {
          int tableStart = i + (3 * 16);
          parseFileTable(buffer, tableStart);
          return;
        }
      }

      throw new Exception("no start of table found!!!");
    }

    private void parseFileTable(ZPhysicalBuffer buffer, int offset)
    {
      ZReader reader = new ZReader(buffer, offset);

      // Each record is four 32-bit words: start, end, vStart and vEnd. An all-zero record ends the
      // table.
      while (true)
      {
        uint start = reader.readUInt32();
        uint end = reader.readUInt32();
        uint vStart = reader.readUInt32();
        uint vEnd = reader.readUInt32();

        if (start == 0x00 && end == 0x00 && vStart == 0x00 && vEnd == 0x00)
        {
          break;
        }
        else if (vStart == 0xffffffff)
        {
          // Records with vStart and vEnd both equal to 0xffffffff are skipped.
          if (vEnd == 0xffffffff)
          {
            continue;
          }
        }

        // Both ranges must be non-empty and non-zero for the file to be treated as compressed. The
        // decompressed length is then taken from the virtual range, vEnd - vStart.
        if (end > start && vEnd > vStart && 
          start != 0 && end != 0 && vStart != 0 && vEnd != 0)
        {
          ZPhysicalBuffer pFile = buffer.getSubBufferPhys((int)start, (int)end);
          // Example: start 0x1000, end 0x1800, vStart 0x20000 and vEnd 0x24000 decompress 0x800
          // bytes into 0x4000 and file the result under (0x20000, 0x24000).
          uint uncompSize = vEnd - vStart;

          ZPhysicalBuffer uncompFile = uncompressBuffer(pFile, uncompSize);
          addEntry(_project, uncompFile, vStart, vEnd);
        }
        else if (end > start)
        {
          // no "DMA File".  Assume raw
          if (vEnd == 0)
          {
            // Raw example: start 0x1000, end 0x1400 and vStart 0x5000 give the key (0x5000,
            // 0x5400). Records that match neither branch add no entry.
            ZPhysicalBuffer subBuffer = buffer.getSubBufferPhys((int)start, (int)end);
            uint size = end - start;
            addEntry(_project, subBuffer, vStart, vStart + size);
          }
        }
      }
    }

    private ZPhysicalBuffer uncompressBuffer(ZPhysicalBuffer input, uint size)
    {
      byte[] output = new byte[size];
      uncompressBuffer(input, output);

      return new ZPhysicalBuffer(output, 0, (int)size);
    }

    /// <summary>
    /// LZ-style decoder. Each flag byte covers 8 items, read from the high bit down. A set bit
    /// means one literal byte. A clear bit means a 2-byte back-reference: the low 12 bits give
    /// offset+1 back from the output position, and the high nibble gives the length. Reading
    /// starts at the input buffer's own start within the image.
    /// </summary>
    private void uncompressBuffer(ZPhysicalBuffer inputBuffer, byte[] output)
    {
      byte[] inData = inputBuffer.getData();
      int outMax = output.Length;
      int pi = inputBuffer.getStart();
      int di = 0;
      int bitCount = 0;
      byte flags = 0;

      while (di < outMax)
      {
        // if we've exhausted flags, refresh
        if (bitCount == 0)
        {
          flags = inData[pi++];
          bitCount = 8;
        }

        if ((flags & 0x80) != 0)
        {
          output[di++] = inData[pi++];
        }
        else
        {
          byte b1 = inData[pi++];
          byte b2 = inData[pi++];

          // Example: b1 0x31 and b2 0x05 give offset 0x105, a copy from di - 262 and a count of 3
          // + 2 = 5. A high nibble of 0 reads one more byte, so 0x10 there gives 16 + 18 = 34
          // bytes.
          int offset = (b1 & 0xf) << 8 | b2;
          int copyIndex = di - (offset + 1);

          int cnt = b1 >> 4;
          if (cnt == 0)
          {
            cnt = inData[pi++] + 18;
          }
          else
          {
            cnt += 2;
          }

          for (int i = 0; i < cnt; ++i)
          {
            // Copying byte by byte lets a back-reference overlap the bytes it is writing, so an
            // offset of 0 repeats the previous byte cnt times.
            output[di++] = output[copyIndex++];
          }
        }

        // move to next bit
        flags <<= 1;
        bitCount--;
      }
    }

    private void addEntry(ZProject project, ZBuffer buffer, uint start, uint end)
    {
      FileEntry entry = new FileEntry();
      // Parsing is deferred until the lazy value is forced; the closure keeps project and buffer.
      entry.file = Lazy.lazy<ZFile>(() => ZFile.parseFile(project, buffer));
      entry.buffer = buffer;
      entry.start = start;
      entry.end = end;

      _fileEntries.Add(entry);
    }

    /// <summary>
    /// Does a linear search for an exact (start, end) match. On a miss, it builds the lazy file
    /// over that raw range of the whole image but does not store it, so each miss creates a new
    /// one.
    /// </summary>
    public ILazy<ZFile> getFile(uint start, uint end)
    {
      foreach (FileEntry entry in _fileEntries)
      {
        if (entry.start == start && entry.end == end)
        {
          return entry.file;
        }
      }

      // couldn't find!!

      ZPhysicalBuffer fileBuffer = _buffer.getSubBufferPhys((int)start, (int)end);
      FileEntry fileEntry = new FileEntry();
      fileEntry.file = Lazy.lazy<ZFile>(() => ZFile.parseFile(_project,fileBuffer));
      fileEntry.buffer = fileBuffer;
      fileEntry.start = start;
      fileEntry.end = end;
      return fileEntry.file;
    }

    public ZBuffer getFileBuffer(uint start, uint end)
    {
      foreach (FileEntry entry in _fileEntries)
      {
        if (entry.start == start && entry.end == end)
        {
          return entry.buffer;
        }
      }
      
      // couldn't find!!
      
      ZPhysicalBuffer fileBuffer = _buffer.getSubBufferPhys((int)start, (int)end);
      // On a miss, the raw range is cached as an entry with no file.
      FileEntry fileEntry = new FileEntry();
      fileEntry.file = null;
      fileEntry.buffer = fileBuffer;
      fileEntry.start = start;
      fileEntry.end = end;
      _fileEntries.Add(fileEntry);
      return fileBuffer;
    }

    private class FileEntry
    {
      public ZBuffer buffer;
      public ILazy<ZFile> file;
      public uint start;
      public uint end;
    }

    private List<FileEntry> _fileEntries = new List<FileEntry>();

    public void parse(ZPhysicalBuffer buffer)
    {
      _buffer = buffer;
      parseFileTableStart(buffer);

      // The name table is read from this fixed range of the image.
      int namesStart = 0xbe80;
      int namesEnd = 0x12310;

      ZPhysicalBuffer namesBuffer = buffer.getSubBufferPhys(namesStart, namesEnd);
      parseNameTable(namesBuffer);

      // Names are assigned before this loop and before the ovl_ check, which reads f.name.
      foreach(var entry in _fileEntries)
      {
        ZFile.scanForScenes(_project, entry.file.forced);
      }

      int ovlCounter = 0;
      foreach (FileEntry entry in _fileEntries)
      {
        ZFile f = entry.file.forced;
        if (f.name != null && f.name.StartsWith("ovl_"))
        {
          ZCodeFile code = ZCodeFile.create(_project, f, ovlCounter);
          // Each overlay gets the running sum of the earlier overlays' expandedSize: sizes 0x100
          // and 0x200 give offsets 0, 0x100 and 0x300.
          ovlCounter += code.expandedSize;
        }
      }
    }

    private void parseNameTable(ZBuffer buffer)
    {
      ZReader reader = buffer.getReader();

      // Names are paired with entries purely by order, one name per entry in file-table order, and
      // forcing each lazy file here parses it.
      foreach (FileEntry entry in _fileEntries)
      {
        string name = parseNameEntry(reader);
        entry.file.forced.name = name;
      }
    }

    private string parseNameEntry(ZReader reader)
    {
      System.IO.StringWriter writer = new System.IO.StringWriter();
      // Each byte becomes one char. All following zero padding is then consumed so the reader
      // stops on the next name: abc followed by four zeros and then def yields abc, with the
      // reader left at d.
      while (reader.peekByte() != 0)
      {
        writer.Write((char)reader.readByte());
      }

      while (reader.peekByte() == 0)
      {
        reader.expectByte(0x00);
      }

      return writer.ToString();
    }

    [ZViewer.ui.UIChildContent("files")]
    public IEnumerable<ILazy<ZFile>> files
    {
      get
      {
        // Yields the lazy wrappers without forcing them.
        foreach (FileEntry entry in _fileEntries)
        {
          yield return entry.file;
        }
      }
    }

    override protected string createLabel()
    {
      return "module";
    }

    private ZProject _project;
    private ZPhysicalBuffer _buffer;
  }
}
