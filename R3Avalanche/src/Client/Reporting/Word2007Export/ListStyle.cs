/*
 * List kinds. Number is explicitly zero, so it is the default value of ListStyle.
 */
namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    public enum ListStyle
    {
        Number = 0,
        Bullet
    }
}
