/*
 * Turns 32-bit MIPS-style instruction words into text. ZAssembly.parse reads a code block one word
 * at a time into a list of ZInstruction values. Each ZInstruction decodes its fields on demand
 * from the stored word and formats itself in ToString, choosing a jump, register (R-type) or
 * immediate (I-type) layout from the top six bits. ZAssembly's private add*Instruction methods
 * decode the same layout on their own and write one line per word to a StringWriter, returning
 * true only for jumps and branches.
 */
using System.Collections.Generic;

namespace ZViewer
{
  /// <summary>
  /// Wraps one raw instruction word; every property is a bit-field view of _inst, which is set only
  /// in the constructor, and a default-constructed value formats as nop.
  /// </summary>
  public struct ZInstruction
  {
    public ZInstruction(uint inst)
    {
      _inst = inst;
    }

    public ZOpcode opcode
    {
      get
      {
        // The top six bits select the format. Example: 0x8FA40010 >> 26 is 0x23 (35), so opcode is
        // the ZOpcode whose value is 35.
        return (ZOpcode)((_inst >> 26) & 0x3f);
      }
    }

    public ZRTypeOpcode rTypeOpcode
    {
      get
      {
        // The low six bits are the function field, which formatRType reads when opcode is RType.
        return (ZRTypeOpcode)(_inst & 0x3f);
      }
    }

    public uint sa
    {
      get
      {
        return (_inst >> 6) & 0x1f;
      }
    }

    public uint rd
    {
      get
      {
        return (_inst >> 11) & 0x1f;
      }
    }

    public uint rt
    {
      get
      {
        return (_inst >> 16) & 0x1f;
      }
    }

    public uint rs
    {
      get
      {
        // For 0x8FA40010, rs is 29, rt is 4 and immediate is 0x0010.
        return (_inst >> 21) & 0x1f;
      }
    }

    public uint immediate
    {
      get
      {
        return (_inst >> 0) & 0xffff;
      }
    }

    public uint immediateAddress
    {
      get
      {
        // The 26-bit target is a word index, and shifting left by 2 makes it a byte address.
        // Example: 0x0C000100 gives 0x100 << 2 = 0x00000400. The result never exceeds 0x0FFFFFFC.
        return (_inst & 0x03ffffff) << 2;
      }
    }

    public override string ToString()
    {
      // An all-zero word is shown as nop before any field is decoded.
      if (_inst == 0)
      {
        return "nop";
      }

      switch (opcode)
      {
        case ZOpcode.j:
        case ZOpcode.jal:
          return string.Format("{0} 0x{1:x8}", opcode, immediateAddress);

        case ZOpcode.RType:
          return formatRType();

        case ZOpcode.beq:
        case ZOpcode.bne:
        case ZOpcode.addi:
        case ZOpcode.addiu:
        case ZOpcode.slti:
        case ZOpcode.sltiu:
        case ZOpcode.andi:
        case ZOpcode.ori:
        case ZOpcode.xori:
        case ZOpcode.lui:
        case ZOpcode.lb:
        case ZOpcode.lh:
        case ZOpcode.lw:
        case ZOpcode.lbu:
        case ZOpcode.lhu:
        case ZOpcode.sb:
        case ZOpcode.sh:
        case ZOpcode.sw:
        case ZOpcode.lwc1:
        case ZOpcode.swc1:
          return formatIType();

        default:
          // Unlisted opcodes print the enum value and the raw word in decimal.
          return string.Format("unknown({0}) : {1}", opcode, _inst);
      }
    }

    private string formatRType()
    {
      ZRTypeOpcode rTypeOpcode = this.rTypeOpcode;
      
      switch (rTypeOpcode)
      {
        case ZRTypeOpcode.add:
        case ZRTypeOpcode.addu:
        case ZRTypeOpcode.sub:
        case ZRTypeOpcode.subu:
        case ZRTypeOpcode.and:
        case ZRTypeOpcode.or:
        case ZRTypeOpcode.xor:
        case ZRTypeOpcode.nor:
          // Three-register operations print as rd = op rs rt, for example $r3 = addu $r1 $r2.
          return string.Format("{0} = {1} {2} {3}",
            getRegName(rd), rTypeOpcode, getRegName(rs), getRegName(rt));

        case ZRTypeOpcode.jr:
          return string.Format("{0} {1}", rTypeOpcode, getRegName(rs));

        default:
          return string.Format("unknown ROpcode({0}) : {1}", rTypeOpcode, _inst);
      }
    }

    private string formatIType()
    {
      ZOpcode opcode = this.opcode;
      
      switch (opcode)
      {
        case ZOpcode.addi:
        case ZOpcode.addiu:
        case ZOpcode.slti:
        case ZOpcode.sltiu:
        case ZOpcode.andi:
        case ZOpcode.ori:
        case ZOpcode.xori:
          // The immediate is cast to short so the decimal form is sign-extended. Because x4
          // formats the short at 16 bits, 0xFFFF prints as 0xffff (-1).
          return string.Format("{0} = {1} {2} 0x{3:x4} ({3})",
            getRegName(rt), opcode, getRegName(rs), (short)immediate);

        case ZOpcode.lui:
          // lui shows the raw 16-bit immediate with no sign.
          return string.Format("{0} = {1} 0x{2:x4}", getRegName(rt), opcode, immediate);

        case ZOpcode.beq:
        case ZOpcode.bne:
          return string.Format("{0} {1} {2} {3}",
            opcode, getRegName(rs), getRegName(rt), immediate);

        case ZOpcode.lb:
        case ZOpcode.lh:
        case ZOpcode.lw:
        case ZOpcode.lbu:
        case ZOpcode.lhu:
        case ZOpcode.lwc1:
          // Loads print as rt = op [rs + offset], with the offset unsigned. For 0x8FA40010 that
          // gives $r4 = op [$r29 + 0x0010].
          return string.Format("{0} = {1} [{2} + 0x{3:x4}]", getRegName(rt), opcode, getRegName(rs), immediate);

        case ZOpcode.sb:
        case ZOpcode.sh:
        case ZOpcode.sw:
        case ZOpcode.swc1:
          // Stores put the source register rt first, because nothing is assigned.
          return string.Format("{0} {1} [{2} + 0x{3:x4}]", opcode, getRegName(rt), getRegName(rs), immediate);

        default:
          return string.Format("unknown({0}) : {1}", opcode, _inst);
      }
    }

    private string getRegName(uint r)
    {
      // Registers are shown by number only, $r0 to $r31, since every register field is 5 bits
      // wide.
      return string.Format("$r{0}", r);
    }

    private uint _inst;
  }

  [ZViewer.ui.UILabel("assembly")]
  public class ZAssembly : IZContent<int>
  {
    public void print(System.IO.TextWriter writer)
    {
      writer.Write("{0}", _text);
    }

    /// <summary>
    /// Reads whole 32-bit words until at least codeSize bytes have been consumed, so a size that is
    /// not a multiple of 4 rounds up. For codeSize 10, words are read at offsets 0, 4 and 8, 12
    /// bytes in all. A codeSize of zero or less reads nothing. Instructions are appended, so
    /// calling parse twice keeps the earlier ones.
    /// </summary>
    public void parse(ZReadContext reader, int codeSize)
    {
      const int increment = 4;
      int totalOffset = 0;
      while (totalOffset < codeSize)
      {
        uint inst = reader.readUInt32();
        _instructions.Add(new ZInstruction(inst));
        totalOffset += increment;
      }
    }

    private bool readAndAddInstruction(ZReadContext reader, System.IO.StringWriter writer)
    {
      uint inst = reader.readUInt32();
      return addInstruction(inst, writer);
    }

    /// <summary>
    /// Writes one line for the word. It returns true only for j, jal, jr, beq and bne; nop and
    /// unknown opcodes return false.
    /// </summary>
    private bool addInstruction(uint instruction, System.IO.StringWriter writer)
    {
      if (instruction == 0)
      {
        writer.WriteLine("nop");
        return false;
      }

      ZOpcode opcode = (ZOpcode)((instruction >> 26) & 0x3f);
      
      switch(opcode)
      {
        case ZOpcode.j:
        case ZOpcode.jal:
        {
          uint jumpAddress = (instruction & 0x03ffffff) << 2;
          writer.WriteLine("{0} 0x{1:x8}", opcode, jumpAddress);
          return true;
        }

        case ZOpcode.RType:
        {
          return addRTypeInstruction(instruction, writer);
        }

        case ZOpcode.beq:
        case ZOpcode.bne:
        case ZOpcode.addi:
        case ZOpcode.addiu:
        case ZOpcode.slti:
        case ZOpcode.sltiu:
        case ZOpcode.andi:
        case ZOpcode.ori:
        case ZOpcode.xori:
        case ZOpcode.lui:
        case ZOpcode.lb:
        case ZOpcode.lh:
        case ZOpcode.lw:
        case ZOpcode.lbu:
        case ZOpcode.lhu:
        case ZOpcode.sb:
        case ZOpcode.sh:
        case ZOpcode.sw:
        case ZOpcode.lwc1:
        case ZOpcode.swc1:
          return addITypeInstruction(instruction, writer);
          
        default:
          writer.WriteLine("unknown({0}) : {1}", opcode, instruction);
          return false;
      }
    }

    private bool addRTypeInstruction(uint instruction, System.IO.StringWriter writer)
    {
      // Fields are extracted with the same shifts as ZInstruction's rd, rt and rs properties.
      ZRTypeOpcode rOpcode = (ZRTypeOpcode)(instruction & 0x3f);
      uint rd = (instruction >> 11) & 0x1f;
      uint rt = (instruction >> 16) & 0x1f;
      uint rs = (instruction >> 21) & 0x1f;

      switch (rOpcode)
      {
        case ZRTypeOpcode.add:
        case ZRTypeOpcode.addu:
        case ZRTypeOpcode.sub:
        case ZRTypeOpcode.subu:
        case ZRTypeOpcode.and:
        case ZRTypeOpcode.or:
        case ZRTypeOpcode.xor:
        case ZRTypeOpcode.nor:
          writer.WriteLine("{0} = {1} {2} {3}",
            getRegName(rd), rOpcode, getRegName(rs), getRegName(rt));
          return false;

        case ZRTypeOpcode.jr:
          writer.WriteLine("{0} {1}", rOpcode, getRegName(rs));
          // jr is the only R-type case that returns true.
          return true;

        default:
          writer.WriteLine("unknown ROpcode({0}) : {1}", rOpcode, instruction);
          return false;
      }
    }

    private bool addITypeInstruction(uint instruction, System.IO.StringWriter writer)
    {
      ZOpcode opcode = (ZOpcode)((instruction >> 26) & 0x3f);
      // Kept as ushort so that load, store and branch offsets print unsigned; only the arithmetic
      // cases below cast it to short.
      ushort immediate = (ushort)(instruction & 0xffff);
      uint rt = (instruction >> 16) & 0x1f;
      uint rs = (instruction >> 21) & 0x1f;

      switch(opcode)
      {
        case ZOpcode.addi:
        case ZOpcode.addiu:
        case ZOpcode.slti:
        case ZOpcode.sltiu:
        case ZOpcode.andi:
        case ZOpcode.ori:
        case ZOpcode.xori:
          writer.WriteLine("{0} = {1} {2} 0x{3:x4} ({3})",
            getRegName(rt), opcode, getRegName(rs), (short)immediate);
          return false;

        case ZOpcode.lui:
          writer.WriteLine("{0} = {1} 0x{2:x4}", getRegName(rt), opcode, immediate);
          return false;
          
        case ZOpcode.beq:
        case ZOpcode.bne:
          writer.WriteLine("{0} {1} {2} {3}",
            opcode, getRegName(rs), getRegName(rt), immediate);
          // beq and bne return true like jumps, and their offset prints in unsigned decimal.
          return true;

        case ZOpcode.lb:
        case ZOpcode.lh:
        case ZOpcode.lw:
        case ZOpcode.lbu:
        case ZOpcode.lhu:
        case ZOpcode.lwc1:
          writer.WriteLine("{0} = {1} [{2} + 0x{3:x4}]", getRegName(rt), opcode, getRegName(rs), immediate);
          return false;

        case ZOpcode.sb:
        case ZOpcode.sh:
        case ZOpcode.sw:
        case ZOpcode.swc1:
          writer.WriteLine("{0} {1} [{2} + 0x{3:x4}]", opcode, getRegName(rt), getRegName(rs), immediate);
          return false;

        default:
          writer.WriteLine("unknown({0}) : {1}", opcode, instruction);
          return false;
      }
    }

    private string getRegName(uint r)
    {
      return string.Format("$r{0}", r);
    }

    /// <summary>
    /// Exposes the list itself as an IEnumerable, so callers also see instructions added by later
    /// parse calls.
    /// </summary>
    public IEnumerable<ZInstruction> instructions { get { return _instructions; } }
    private List<ZInstruction> _instructions = new List<ZInstruction>();
    private string _text = "";
  }
}
