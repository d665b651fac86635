/*
 * Holds a user's login, first name, last name and role, fixed at construction and exposed
 * read-only; the class is marked serializable.
 */
using System;

namespace R3.Avalanche.Plugin
{
    [Serializable]
    public class UserInfo
    {
        private string login;
        private string firstName;
        private string lastName;
        private string role;

        public UserInfo(string login, string firstName, string lastName, string role)
        {
            this.login = login;
            this.firstName = firstName;
            this.lastName = lastName;
            this.role = role;
        }

        public string Login
        {
            get { return login; }
        }

        public string FirstName
        {
            get { return firstName; }
        }

        public string LastName
        {
            get { return lastName; }
        }

        public string Role
        {
            get { return role; }
        }

        public string FullName
        {
            // Null names count as empty and Trim drops the gap: "Ann" with a null last name gives
            // "Ann", and both null give an empty string.
            get { return string.Format("{0} {1}", firstName ?? "", lastName ?? "").Trim(); }
        }
    }
}
