/*
 * Operating system kinds, with Other (0) as the default. The order is not chronological:
 * Windows3_1 is 14, after MacOSX, so comparing values says nothing of age.
 */
namespace R3.Avalanche.Utils
{
    public enum OSType
    {
        Other,
        Windows95,
        Windows98,
        WindowsME,
        WindowsNT3_51,
        WindowsNT4_0,
        Windows2000,
        WindowsXP,
        Windows2003,
        WindowsVista,
        WindowsCE,
        Unix,
        Xbox,
        MacOSX,
        Windows3_1,
        Windows2008,
        Windows7,
        Windows8,
        Windows8_1,
        Windows10,
        Windows10_1511
    }
}
