/*
 * Wraps a 32-bit value as unsigned so it prints as eight lowercase hex digits, e.g. 0x0000002a.
 */
namespace ZViewer
{
    public struct HexInt32
    {
        uint _value;

        public HexInt32(int value) { _value = (uint)value; }
        public HexInt32(uint value) { _value = value; }

        public uint value { get { return _value; } }

        public override string ToString() { return string.Format("0x{0:x8}", _value); }
    }
}
