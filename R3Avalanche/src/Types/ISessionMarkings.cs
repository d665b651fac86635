namespace R3.Avalanche.Types
{
    /// <summary>
    /// The markings made on a session during its review.
    /// </summary>
    public interface ISessionMarkings
    {
    }
}
