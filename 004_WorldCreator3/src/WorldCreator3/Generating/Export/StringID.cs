// Stand-in for the obfuscator's table of hidden string ids, which the first commit does not hold.
// Nothing is decoded: each member is a placeholder made from its own name.
namespace WorldCreator3.Generating.Export;

internal static class StringID
{
    public const string X061BDAY2J30V52AC59N_UNIT = nameof(X061BDAY2J30V52AC59N_UNIT);
    public const string X061EDHB4FN0LZAAUC3G_UNIT = nameof(X061EDHB4FN0LZAAUC3G_UNIT);
    public const string X061H3DLU5BDD80SHIL_UNIT = nameof(X061H3DLU5BDD80SHIL_UNIT);
    public const string X061QZMP8JQAGM8D17T4_UNIT = nameof(X061QZMP8JQAGM8D17T4_UNIT);
    public const string X061RLQD45W1D6RW6DV_UNIT = nameof(X061RLQD45W1D6RW6DV_UNIT);
    public const string X061VT128DR0DDXZ1SMI_UNIT = nameof(X061VT128DR0DDXZ1SMI_UNIT);
    public const string X0642J4ALTD01LBB8DYP_UNIT = nameof(X0642J4ALTD01LBB8DYP_UNIT);
    public const string X0642XH7B7V01JY1W4US_UNIT = nameof(X0642XH7B7V01JY1W4US_UNIT);
}
