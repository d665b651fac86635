namespace R3.Avalanche.Types
{
    /// <summary>
    /// An editor of a change to a sim variable (an ISimVarChange effect).
    /// </summary>
    public interface ISimVarChangeEditor : ISimEffectEditor
    {
    }
}
