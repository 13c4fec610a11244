/*
 * Plain mutable structs and an enum describing colors, images, tiles, tile sizes and texture
 * settings. ZSetTileOptions holds separate address options for the s and t axes. ZTile groups tile
 * bounds with a pitch and a data cursor. Assigning any of these structs copies its fields.
 */
using System.Windows;

namespace ZViewer
{
    public struct ZColorRGBA
    {
        public byte r, g, b, a;
    }

    public struct ZSetTileOptions
    {
        public uint tmem;
        public uint line;
        public uint size;
        public uint format;
        public uint palette;
        public uint tileIdx;
        public ZTextureAddressOptions sOptions;
        public ZTextureAddressOptions tOptions;
    }

    public struct ZSetTileSizeOptions
    {
        public uint minS;
        public uint minT;
        public uint maxS;
        public uint maxT;
        public uint tileIdx;
    }

    public struct ZTextureAddressOptions
    {
        public uint shift;
        public uint mask;
        public bool mirror;
        public bool clamp;
    }

    public struct ZTile
    {
        public ZTileOptions options;
        public uint pitch;
        public ZCursor dataCursor;
    }

    /// <summary>
    /// Declaration order sets the values 0 to 7, RGBA being 0 and Unknown3 being 7, so any 3-bit
    /// format number casts to a named member.
    /// </summary>
    public enum ZImageFormat
    {
        RGBA,
        YUV,
        CI,
        IA,
        I,
        Unknown1,
        Unknown2,
        Unknown3
    }

    public struct ZTileOptions
    {
        public uint minS;
        public uint minT;
        public uint maxS;
        public uint maxT;
        /// <summary>
        /// Unlike the uint tileIdx in ZSetTileSizeOptions, this one is signed.
        /// </summary>
        public int tileIdx;
    }

    public struct ZSetImageOptions
    {
        public ZImageFormat format;
        public uint size;
        public uint width;
        public ZCursor dataCursor;
    }

    public struct ZTextureOptions
    {
        public uint level; public uint tile;
        public float scaleS, scaleT;
        public bool enable;
    }
}
