namespace R3.Avalanche.Types
{
    /// <summary>
    /// An element that can be placed on a screen of the program (a Windows Forms or WPF control).
    /// </summary>
    public interface IScreenElement
    {
    }
}
