using System;
using System.Collections;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A simple structure used when String-array-only legacy behavior is required,
    /// for example to store the members of an ad-hoc group chat.
    /// </summary>
    public interface IParticipantList
    {
        /// <summary>
        /// Test whether the given person is a participant in the list.
        /// </summary>
        bool ContainsPerson(string login);

        /// <summary>
        /// Return all people involved in this list
        /// </summary>
        string[] GetPeopleInvolved();

        /// <summary>
        /// Allows an external caller to add a new person to the participant list
        /// </summary>
        /// <param name="login">The login name of the person to be added.</param>
        void AddPerson(string login);

        /// <summary>
        /// Counterpart to AddPerson, also keyed by login.
        /// </summary>
        void DeletePerson(string login);

        string[] ToStringArray();

        /// <summary>
        /// Get the string list version of this participant list.
        /// </summary>
        /// <returns>List of string representations of the participants.</returns>
        List<string> ToStringList();
        int Count { get; }
        /// <summary>
        /// Non-generic enumerator: foreach over this list yields object, so each item needs a cast.
        /// </summary>
        IEnumerator GetEnumerator();

        /// <summary>
        /// Callers that cache the logins from GetPeopleInvolved or ToStringList can refresh them on
        /// this event.
        /// </summary>
        event EventHandler<PeopleChangeArgs> PeopleChanged;
    }
}
