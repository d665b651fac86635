/*
 * Describes one change to a user: the Whodunnit value, the modification type and the affected
 * login, all fixed at construction. UserDetailsLookupCache reads the type and login to evict that
 * user and, on a removal, to remember the login as missing.
 */
using System;

namespace R3.Avalanche.Types
{

    /// <summary>
    /// Object for passing changed user information when a User Service is edited
    /// </summary>
    [Serializable]
    public class UsersChangedEventArgs : EventArgs
    {
        private string whodunnit;
        private ModificationType type;
        private string userLogin;

        public UsersChangedEventArgs(string whodunnit, ModificationType type, string userLogin)
        {
            this.whodunnit = whodunnit;
            this.type = type;
            this.userLogin = userLogin;
        }

        public string Whodunnit
        {
            get { return whodunnit; }
        }

        public ModificationType Type
        {
            get { return type;}
        }

        public string UserLogin
        {
            get { return userLogin; }
        }
    }
}
