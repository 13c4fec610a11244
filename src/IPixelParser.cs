/*
 * Parses a row of width pixels from a ZReadContext into outData at index.
 */
namespace ZViewer
{
    public interface IPixelParser
    {
        void parseRow(int width, ZReadContext reader, byte[] outData, int index);
    }
}
