namespace R3.Avalanche.Client
{
    /// <summary>
    /// A contact that the user typed in: its name is both its id and its display name.
    /// </summary>
    public partial class UserSpecifiedContact
    {
        public UserSpecifiedContact(string id, string displayName, string emailAddress, string phoneNumber)
            : base(id, id, null, displayName, emailAddress, phoneNumber, true)
        {
        }
    }
}
