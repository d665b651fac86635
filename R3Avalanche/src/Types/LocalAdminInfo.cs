/*
 * Serializable holder for a local administrator's email, first name and last name, each set
 * directly from the constructor's arguments.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class LocalAdminInfo 
    {
        public string Email {get; set;}
        public string FirstName {get; set;}
        public string LastName { get; set; }
 
        public LocalAdminInfo(string email, string firstName, string lastName)
        {
            Email = email;
            FirstName = firstName;
            LastName = lastName;
        }
    }
}
