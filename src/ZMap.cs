/*
 * Parses a map or scene file into a list of opcode records and draws the records that can be
 * drawn. ZMapBase.parse peeks each opcode byte and hands the reader to a per-opcode class whose
 * constructor consumes that record itself, stopping after the 0x14 end record. Records that hold
 * pointers follow them through the reader, so nested data such as actor lists, collision sections
 * and further maps is parsed while the op list is built. ZCursor names a position as project,
 * file, segment and offset. The static entry points map a segment number onto the file before
 * reading from its offset 0.
 */
using System.Windows.Media.Media3D;
using ZViewer.ui;
using System.Collections.Generic;

namespace ZViewer
{
//------------------------------------------------------------------------------

/// ZSubMaps --------------------------------------------------------------------

public class ZSubMaps : IZContent
{
    /// <summary>
    /// Holds only the submaps that were actually present, so it has zero, one or two entries.
    /// </summary>
    private List<ZMapBase> _submaps = new List<ZMapBase>();

    /// <summary>
    /// Always tries exactly two optional submap slots in order. A slot that yields null is skipped
    /// rather than stored.
    /// </summary>
    public void parse(ZReadContext reader)
    {
        parsePossibleSubMap(reader);
        parsePossibleSubMap(reader);
    }

    private void parsePossibleSubMap(ZReadContext reader)
    {
        ZMapBase submap = reader.readIndirectOptional<ZMapBase>();
        // Each ZMapBase found here parses its own op list in turn, so maps can nest.
        if (submap != null) { _submaps.Add(submap); }
    }
}

[UILabelAttribute("submap")]
public class ZSubMapOp : ZMapOp
{
    private ZSubMaps _submaps;

    public ZSubMapOp(ZReadContext reader)
    {
        // Layout is opcode 0x18 and three zero bytes, then an indirect reference to the pair of
        // submap slots.
        reader.expectByte(0x18);
        reader.expectBytes(0, 3);
        _submaps = reader.readIndirect<ZSubMaps>();
    }
}

/// ZActorListOp ----------------------------------------------------------------

[UILabelAttribute("actor.list")]
public class ZActorListOp : ZMapOp
{
    private ZList<ZActor> _actors;

    public ZActorListOp(ZReadContext reader) : this(1, reader) { }
    /// <summary>
    /// Shared layout for actor and player-spawn lists: the given opcode is checked, the next byte
    /// is the entry count (so at most 255 actors), two zero bytes follow, then the actors are read
    /// indirectly.
    /// </summary>
    public ZActorListOp(byte opcode, ZReadContext reader)
    {
        reader.expectByte(opcode);
        int count = reader.readByte();
        reader.expectBytes(0, 2);
        _actors = reader.readIndirectList<ZActor>(count);
    }

    [UIContentList]
    public IEnumerable<ZActor> actors { get { return _actors; }}
}

[UILabelAttribute("player.spawn.list")]
public class ZPlayerSpawnListOp : ZActorListOp
{
    /// <summary>
    /// Same layout as the actor list, but it expects opcode 0 instead of 1.
    /// </summary>
    public ZPlayerSpawnListOp(ZReadContext reader) : base(0, reader) { }
}

/// ZSceneActorListOp -----------------------------------------------------------

[UILabelAttribute("scene.actor.list")]
public class ZSceneActorListOp : ZMapOp
{
    private ZList<ZSceneActor> _actors;

    public ZSceneActorListOp(ZReadContext reader)
    {
        // Same header layout as the actor list, with opcode 0x0e and scene-actor entries.
        reader.expectByte(0x0e);
        int count = reader.readByte();
        reader.expectBytes(0, 2);
        _actors = reader.readIndirectList<ZSceneActor>(count);
    }

    [UIContentList]
    public IEnumerable<ZSceneActor> actors { get { return _actors; }}
}

/// ZGroupListOp ----------------------------------------------------------------

public struct ZGroup : IZContent
{
    private ushort _id;

    [UIProperty]
    public ushort id { get { return _id; }}

    public void parse(ZReadContext reader)
    {
        // A group entry is nothing but a 16-bit id.
        _id = reader.readUInt16();
    }
}

[UILabelAttribute("group.list")]
public class ZGroupListOp : ZMapOp
{
    private ZList<ZGroup> _groups;

    public ZGroupListOp(ZReadContext reader)
    {
        // Opcode 0x0b, a one-byte count and two zero bytes, then that many 16-bit group ids.
        reader.expectByte(0x0b);
        int count = reader.readByte();
        reader.expectBytes(0, 2);
        _groups = reader.readIndirectList<ZGroup>(count);
    }

    [UIContentList]
    public IEnumerable<ZGroup> groups { get { return _groups; }}
}

public class ZMarker : ZNode, IZContent
{
    private string _comment;

    /// <summary>
    /// Gets the marker from the project at the given offset and then attaches the comment. Because
    /// parse reads nothing, the comment is the only data a marker carries.
    /// </summary>
    public static ZMarker create(ZProject project, ZFile file, int offset, string comment)
    {
        ZMarker marker = project.getContent<ZMarker>(new ZCursor(project, file, 0x99, offset));
        marker.comment = comment;
        return marker;
    }

    protected override string createLabel() { return "marker"; }

    public void parse(ZReadContext reader) { }

    public string comment
    {
        get { return _comment; }
        set { _comment = value; }
    }
}

/// ZCollisionSectionOp ---------------------------------------------------------

[UILabelAttribute("collision.section")]
public class ZCollisionSectionOp : ZMapOp
{
    private ZCollisionSection _collisionSection;

    public ZCollisionSectionOp(ZReadContext reader)
    {
        // Opcode 0x03 and three zero bytes. The section pointer is optional, so collisionSection
        // may be null.
        reader.expectByte(0x03);
        reader.expectBytes(0, 3);
        _collisionSection = reader.readIndirectOptional<ZCollisionSection>();
    }

    [UIContent]
    public ZCollisionSection collisionSection { get { return _collisionSection; } }
}

public class ZCollisionSection : ZNode, IZContent
{
    private short _minX;
    private short _minY;
    private short _minZ;
    private short _maxX;
    private short _maxY;
    private short _maxZ;
    private ZList<ZCollisionVertex> _vertices;
    private ZList<ZCollisionTriangle> _triangles;
    private ZList<ZCollisionType> _types;
    private ZCameraOptions _cameraOptions; 
    private ZList<ZWaterVolume> _waterVolumes;

    [UIProperty]
    public short minX { get { return _minX; } }
    [UIProperty]
    public short minY { get { return _minY; } }
    [UIProperty]
    public short minZ { get { return _minZ; } }
    [UIProperty]
    public short maxX { get { return _maxX; } }
    [UIProperty]
    public short maxY { get { return _maxY; } }
    [UIProperty]
    public short maxZ { get { return _maxZ; } }
    [UIProperty]
    public IEnumerable<ZCollisionVertex> vertices { get { return _vertices; } }
    [UIProperty]
    public IEnumerable<ZCollisionTriangle> triangles { get { return _triangles; } }
    [UIProperty]
    public IEnumerable<ZCollisionType> types { get { return _types; } }
    [UIProperty]
    public IEnumerable<ZWaterVolume> waterVolumes { get { return _waterVolumes; } }

    protected override string createLabel() { return "collision.section"; }

    /// <summary>
    /// Read order matters: bounds, vertices, triangles, then types. The type count is only known
    /// once the triangles are in memory, and camera options and water volumes follow after that.
    /// </summary>
    public void parse(ZReadContext reader)
    {
        _minX = reader.readSInt16();
        _minY = reader.readSInt16();
        _minZ = reader.readSInt16();
        _maxX = reader.readSInt16();
        _maxY = reader.readSInt16();
        _maxZ = reader.readSInt16();
        // Counts are 16-bit, each followed by two zero bytes before its pointer.
        int vertexCount = reader.readUInt16();
        reader.expectBytes(0, 2);
        _vertices = reader.readIndirectList<ZCollisionVertex>(vertexCount);
        int triangleCount = reader.readUInt16();
        reader.expectBytes(0, 2);
        _triangles = reader.readIndirectList<ZCollisionTriangle>(triangleCount);
        // Starting at -1 makes an empty triangle list yield zero types after the +1 below.
        int typeCount = -1;
        // The type table has no stored count, so it is sized from the highest type index used. For
        // example, triangles with indices 0, 2 and 1 give a maximum of 2, so 3 types are read.
        foreach (ZCollisionTriangle triangle in _triangles)
        {
            if (triangle.typeIndex > typeCount) { typeCount = triangle.typeIndex; }
        }
        typeCount += 1;
        _types = reader.readIndirectList<ZCollisionType>(typeCount);
        // May be null. When present, its parse reads no fields.
        _cameraOptions = reader.readIndirectOptional<ZCameraOptions>();
        int waterVolumeCount = reader.readUInt16();
        reader.expectBytes(0, 2);
        _waterVolumes = reader.readIndirectList<ZWaterVolume>(waterVolumeCount);
    }
}

/// <summary>
/// A vertex is three signed 16-bit coordinates.
/// </summary>
public struct ZCollisionVertex : IZContent
{
    private short _x;
    private short _y;
    private short _z;

    [UIProperty]
    public short x { get { return _x; } }
    [UIProperty]
    public short y { get { return _y; } }
    [UIProperty]
    public short z { get { return _z; } }

    private string createLabel()
    {
        return string.Format("pos: {0}  {1}  {2}", _x, _y, _z);
    }

    public void parse(ZReadContext reader)
    {
        _x = reader.readSInt16();
        _y = reader.readSInt16();
        _z  = reader.readSInt16();
    }
}

/// <summary>
/// A triangle is eight unsigned 16-bit words: a type index, three vertex indices and four further
/// words shown in hex in the label.
/// </summary>
public struct ZCollisionTriangle : IZContent
{
    private ushort _type;
    private ushort _index0;
    private ushort _index1;
    private ushort _index2;
    private ushort _a;
    private ushort _b;
    private ushort _c;
    private ushort _d;

    [UIProperty]
    public int typeIndex { get { return _type; } }

    private string createLabel()
    {
        return string.Format(
            "type:{0:x4} indices:{1}, {2}, {3} extra: {4:x4} {5:x4} {6:x4} {7:x4}",
            _type, _index0, _index1, _index2, _a, _b, _c, _d);
    }

    public void parse(ZReadContext reader)
    {
        _type = reader.readUInt16();
        _index0 = reader.readUInt16();
        _index1 = reader.readUInt16();
        _index2 = reader.readUInt16();
        _a = reader.readUInt16();
        _b = reader.readUInt16();
        _c = reader.readUInt16();
        _d = reader.readUInt16();
    }
}

/// <summary>
/// A collision type is two 32-bit words, shown as hex.
/// </summary>
public struct ZCollisionType : IZContent
{
    private uint _word0;
    private uint _word1;

    [UIProperty]
    public uint word0 { get { return _word0; } }
    [UIProperty]
    public uint word1 { get { return _word1; } }

    private string createLabel()
    {
        return string.Format("{0:x8} {1:x8}", _word0, _word1); 
    }

    public void parse(ZReadContext reader)
    {
        _word0 = reader.readUInt32();
        _word1 = reader.readUInt32();
    }
}

public class ZCameraOptions : IZContent
{
    /// <summary>
    /// Reads no fields, so the object records only that a camera options pointer was present.
    /// </summary>
    void IZContent.parse(ZReadContext reader)
    {
    }
}

public class ZWaterVolume : IZContent
{
    /// <summary>
    /// Reads no fields, so the water volume list has the file's count of entries but no data in
    /// them.
    /// </summary>
    void IZContent.parse(ZReadContext reader)
    {
    }
}

/// ZUknownPtr ---------------------------------------------------------------------

[UILabelAttribute("unknown map op")]
public class ZUknownPtrOp : ZMapOp
{
    private byte _opcode;
    private byte _count;

    protected string createLabel()
    {
        return string.Format("{0:x2}  count:{1} segment:{2} ofset:{3:x6}",
            _opcode, _count, 0, 0);
    }

    /// <summary>
    /// Serves opcodes 0x06, 0x0d, 0x0f and 0x13. Any opcode byte is accepted, then a count byte and
    /// two zero bytes. The target is read as a ZMarker and the result is not kept.
    /// </summary>
    public ZUknownPtrOp(ZReadContext reader)
    {
        _opcode = reader.readByte();
        _count = reader.readByte();
        reader.expectBytes(0, 2);
        reader.readIndirect<ZMarker>();
    }
}

/// ZEndMapOp ----------------------------------------------------------------

[UILabelAttribute("map.end")]
public class ZEndMapOp : ZMapOp
{
    public ZEndMapOp(ZReadContext reader)
    {
        // The end record is the 0x14 opcode followed by seven zero bytes.
        reader.expectByte(0x14);
        reader.expectBytes(0, 7);
    }
}

/// ZUnknownMapOp ---------------------------------------------------------------

[UILabelAttribute("unknown map op")]
public class ZUnknownMapOp : ZMapOp
{
    private byte _opcode;
    private byte[] _data;

    /// <summary>
    /// Takes any opcode plus seven raw bytes. That is the same eight-byte length as the end record,
    /// so the next peek starts eight bytes further on.
    /// </summary>
    public ZUnknownMapOp(ZReadContext reader)
    {
        _opcode = reader.readByte();
        _data = reader.readBytes(7);
    }

    protected string createLabel()
    {
        // Example: opcode 0x05 with data 01 00 00 00 00 00 00 gives "05  01  00  00  00  00  00
        // 00".
        string str = string.Format("{0:x2}", _opcode);
        foreach (byte b in _data) { str += string.Format("  {0:x2}", b); }
        return str;
    }
}

/// ZMapBase --------------------------------------------------------------------

public class ZMapBase : IZDrawable, IZContent
{
    /// <summary>
    /// Kept only until parseMapFile or parseSceneFile replaces it with the file name.
    /// </summary>
    private string _name = "unnamed!!!";
    private ZList<ZMapOp> _ops = new ZList<ZMapOp>();

    [UIProperty]
    public string name
    {
        get { return _name; }
        set { _name = value; }
    }

    protected virtual ZMapOp parseOp(byte opcode, ZReadContext reader)
    {
        // Each constructor called here consumes its own opcode byte, which is why parse only peeks
        // it.
        switch (opcode)
        {
            case 0: return new ZPlayerSpawnListOp(reader);
            case 1: return new ZActorListOp(reader);
            case 0x0b: return new ZGroupListOp(reader);
            case 0x04: return new ZMapListOp(reader);
            case 0x0e: return new ZSceneActorListOp(reader);
            case 0x03: return new ZCollisionSectionOp(reader);
            case 0x06: case 0x0d: case 0x0f: case 0x13: return new ZUknownPtrOp(reader);
            case 0x0a: return new ZMapGraphicsOp(reader);
            case 0x18: return new ZSubMapOp(reader);
            default: return new ZUnknownMapOp(reader);
        }
    }

    public void parse(ZReadContext reader)
    {
        while (true)
        {
            // Peeked rather than read, because the op constructors check or store the opcode
            // themselves.
            byte opcode = reader.peekByte(); 
            // The loop ends only after a 0x14 record, which is kept as the last op.
            if (opcode == 0x14) { _ops.Add(new ZEndMapOp(reader)); break; }
            _ops.Add(parseOp(opcode, reader));
        }
    }

    [UIContentList]
    public IEnumerable<ZMapOp> ops { get { return _ops; } }

    /// <summary>
    /// Draws ops in file order and skips any op that is not IZDrawable.
    /// </summary>
    public void draw(ZDrawContext context)
    {
        foreach (ZMapOp op in _ops)
        {
            IZDrawable d = op as IZDrawable;
            if (d != null) { d.draw(context); }
        }
    }

    public static ZMap parseMapFile(ZProject project, ZFile file)
    {
        // The segment mapping is registered before the map is requested, so parsing happens with
        // segment 3 already pointing at this file. The name is set after the content is returned.
        file.addSegmentMapping(3, file);
        ZMap map = project.getContent<ZMap>(new ZCursor(project, file, 0x99, 0));
        map.name = file.name;
        return map;
    }

    public static ZScene parseSceneFile(ZProject project, ZFile file)
    {
        // Same sequence as parseMapFile, but scene files are mapped as segment 2.
        file.addSegmentMapping(2, file);
        ZScene map = project.getContent<ZScene>(new ZCursor(project, file, 0x99, 0));
        map.name = file.name;
        return map;
    }
}

[UILabelAttribute("map")]
public class ZMap : ZMapBase {}

[UILabelAttribute("scene")]
public class ZScene : ZMapBase, IZHasName {}

/// ZCursor ---------------------------------------------------------------------

// include project in cursor for convenient access to SegmentMaps, etc.
public struct ZCursor
{
    public ZProject project;
    public ZFile file;
    public byte segment;
    public int offset;

    public ZCursor(ZProject project, ZFile file, byte segment, int offset)
    {
        this.project = project;
        this.file = file;
        this.segment = segment;
        this.offset = offset;
    }

    /// <summary>
    /// Works on a copy of the struct, so the original cursor is left unchanged.
    /// </summary>
    public ZCursor offsetTo(int delta)
    {
        ZCursor newCursor = this;
        newCursor.offset += delta;
        return newCursor;
    }

    /// <summary>
    /// A cursor with no file counts as null, whatever its segment and offset.
    /// </summary>
    public bool isNull { get { return file == null; } }

    public override int GetHashCode()
    {
        // Combines all four fields with a multiplier of 29, so cursors that differ only in offset
        // usually hash differently.
        int h = project.GetHashCode();
        h = h * 29 + file.GetHashCode();
        h = h * 29 + segment.GetHashCode();
        h = h * 29 + offset.GetHashCode();
        return h;
    }
}

//------------------------------------------------------------------------------
}
