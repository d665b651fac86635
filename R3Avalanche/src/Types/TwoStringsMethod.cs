/*
 * General-purpose callback taking two strings, with no return value.
 */
namespace R3.Avalanche.Types
{
    public delegate void TwoStringsMethod(string s1, string s2);
}
