namespace ZViewer
{
    /// <summary>
    /// Primary opcodes, the top 6 bits of an instruction. Members take implicit values 0 to 63 in
    /// declaration order, so each position is the numeric code; RType (0) selects the function
    /// field named by ZRTypeOpcode.
    /// </summary>
    public enum ZOpcode
    {
        RType, Op_REGIMM, j, jal,
        beq, bne, Op_BLEZ, Op_BGTZ,
        addi, addiu, slti, sltiu,
        andi, ori, xori, lui,
        Op_COP0, Op_COP1, Op_COP2, Op_UNK1,
        Op_BEQL, Op_BNEL, Op_BLEZL, Op_BGTZL,
        Op_DADDI, Op_DADDIU, Op_LDL, Op_LDR,
        Op_UNK2, Op_UNK3, Op_UNK4, Op_UNK5,
        lb, lh, Op_LWL, lw,
        lbu, lhu, Op_LWR, Op_LWU,
        sb, sh, Op_SWL, sw,
        Op_SDL, Op_SDR, Op_SWR, Op_CACHE,
        Op_LL, lwc1, Op_LWC2, Op_UNK6,
        Op_LLD, Op_LDC1, Op_LDC2, Op_LD,
        Op_SC, swc1, Op_SWC2, Op_UNK7,
        Op_SCD, Op_SDC1, Op_SDC2, Op_SD
    }
}
