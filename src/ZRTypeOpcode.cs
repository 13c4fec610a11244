/*
 * Names for every value of a 6-bit function field. The members are listed in order without
 * explicit values.
 */
using System.Xml.Serialization;
using System.Windows;

namespace ZViewer
{
    /// <summary>
    /// Values follow declaration order, so jr is 8, add is 32 and SpecOp_DSRA32 is 63. The 64 names
    /// cover every 6-bit value, so any such number casts to a named member.
    /// </summary>
    public enum ZRTypeOpcode
    {
        SpecOp_SLL, SpecOp_UNK11, SpecOp_SRL, SpecOp_SRA,
        SpecOp_SLLV, SpecOp_UNK12, SpecOp_SRLV, SpecOp_SRAV,
        jr, SpecOp_JALR, SpecOp_UNK13, SpecOp_UNK14,
        SpecOp_SYSCALL, SpecOp_BREAK, SpecOp_UNK15, SpecOp_SYNC,
        SpecOp_MFHI, SpecOp_MTHI, SpecOp_MFLO, SpecOp_MTLO,
        SpecOp_DSLLV, SpecOp_UNK16, SpecOp_DSRLV, SpecOp_DSRAV,
        SpecOp_MULT, SpecOp_MULTU, SpecOp_DIV, SpecOp_DIVU,
        SpecOp_DMULT, SpecOp_DMULTU, SpecOp_DDIV, SpecOp_DDIVU,
        add, addu, sub, subu,
        and, or, xor, nor,
        SpecOp_UNK17, SpecOp_UNK18, SpecOp_SLT, SpecOp_SLTU,
        SpecOp_DADD, SpecOp_DADDU, SpecOp_DSUB, SpecOp_DSUBU,
        SpecOp_TGE, SpecOp_TGEU, SpecOp_TLT, SpecOp_TLTU,
        SpecOp_TEQ, SpecOp_UNK19, SpecOp_TNE, SpecOp_UNK20,
        SpecOp_DSLL, SpecOp_UNK21, SpecOp_DSRL, SpecOp_DSRA,
        SpecOp_DSLL32, SpecOp_UNK22, SpecOp_DSRL32, SpecOp_DSRA32
    }
}
