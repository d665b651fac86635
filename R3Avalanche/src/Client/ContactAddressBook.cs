using System;
using System.Collections;
using R3.Avalanche.Types;
using System.Collections.Generic;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// A collection of contacts.
    /// </summary>
    public class ContactAddressBook : CollectionBase, IReadOnlyContactBook
    {
        /// <summary>
        /// Event raised when a contact in this address book is added, removed or
		/// its presence changes etc.
        /// </summary>
        public event EventHandler<ContactsChangedArgs> ContactsChanged;

        /// <summary>
        ///  Create a new (empty) contact address book. 
        /// </summary>
        public ContactAddressBook()
			: base()
		{
		}

		/// <summary>
		/// Copy constructor is there to create a new copy of an address book for
		/// seperate treatment.  For example, you might want to store user's orginal
		/// address book before you add a bunch of contacts for the duration of an
		/// exercise.
		/// </summary>
		/// <param name="reference"></param>
		public ContactAddressBook(ContactAddressBook reference)
			: base()
		{
			// Contacts are added by reference, so both books share the same contact objects. No
			// handler can be attached yet, so these Adds raise no events.
			foreach (ICommunicationContact contact in reference)
			{
				Add(contact);
			}
		}

        /// <summary>
        /// Return the contact with  the given index.
        /// </summary>
        /// <param name="index">The index of the contact to be selected.
        /// </param>
        /// <returns></returns>
        public ICommunicationContact this[int index]
        {
            // Replacing an entry here skips the duplicate check in Add and raises no
            // ContactsChanged event.
            set
            {
                List[index] = value;
            }

            get
            {
                // An index at or past Count gives null instead of throwing. A negative index still
                // reaches List and throws.
                if (index < (List.Count))
                {
					return (ICommunicationContact)(List[index]);
                }
                return null;
            }
        }

        /// <summary>
        ///  Add a new contact to this address book. 
        /// </summary>
        /// <param name="contact">The new contact to be added.
        /// </param>
        public void Add(ICommunicationContact contact)
		{
			// Duplicates are judged by List.Contains, which uses the contact's Equals. A duplicate
			// is dropped with no event.
			if (!List.Contains(contact))
			{
				List.Add(contact);
				fireChange(ModificationType.Added, contact);
			}
		}

    	/// <summary>
		/// Remove a contact from this address book.
		/// </summary>
		/// <param name="contact">The contact to be removed.</param>
		public void Remove(ICommunicationContact contact)
		{
			List.Remove(contact);
			fireChange(ModificationType.Removed, contact);
		}

		/// <summary>
		/// Common method to fire events when the contents of this address book
		/// change.
		/// </summary>
		/// <param name="modificationType">Whether are being added, removed or
		/// modified.</param>
		/// <param name="contact">The contact which is being affected.</param>
		private void fireChange(ModificationType modificationType, ICommunicationContact contact)
		{
			if (ContactsChanged != null) 
			{
				ContactsChanged(this, new ContactsChangedArgs(modificationType, contact));
			}
		}

		/// <summary>
		/// Find the real person in this address book (if any) who has a given login.
		/// </summary>
		/// <param name="login">The login to search for.</param>
		/// <returns>The matching contact or null if not found.</returns>
		public RealPersonContact FindRealPerson(string login)
		{
			// Linear search - probably not the fastest but it'll do for most systems. //
			foreach (ICommunicationContact contact in List)
			{
				// Id is compared with ordinal string equality, so case must match exactly. The
				// first match in insertion order wins.
				if ((contact is RealPersonContact)
					&& (contact.Id == login))
				{ 
					return (RealPersonContact)contact; 
				}
			}
			return null;
		}

        /// <summary>
        /// get a robotcontact by robot id, return null if not found
        /// </summary>
        /// <param name="robotId"></param>
        /// <returns></returns>
        public RobotContact FindRobotPerson(string robotId)
        {            
            return findRobotPerson(robotId);
        }

        /// <summary>
        /// Linear search for a robot within the contact address book.
        /// </summary>
        /// <param name="robotId"></param>
        /// <returns></returns>
        private RobotContact findRobotPerson(string robotId)
        {
            foreach (ICommunicationContact contact in List)
            {
                if ((contact is RobotContact)
                        && (contact.Id == robotId))
                { 
                    return (RobotContact)contact; 
                }
            }
            return null;
        }

		/// <summary>
		/// Find a contact (or null) whose name matches the given string.
		/// </summary>
		/// <param name="contact_search_string">The string to match
		/// (case-insensitive).</param>
		/// <returns>The first contact found or null if none were
		/// found.</returns>
		public ICommunicationContact FindContact(string contact_search_string, bool include_real_contacts, bool include_fake_contacts)
		{
			foreach (ICommunicationContact contact in List)
			{
				bool highConfidence;
				// The first contact in list order that matches and is of an allowed kind wins. A
				// contact that is neither a RobotContact nor a RealPersonContact never matches.
				if (contact.IsMatch(contact_search_string, out highConfidence)
					// Note that this weeds out contacts that are the wrong sort.
					&& ((include_fake_contacts && (contact is RobotContact))
						|| (include_real_contacts && (contact is RealPersonContact))))
				{ 
					return contact; 
				}
			}
			return null;
		}

		/// <summary>
		/// Either finds the contact or, if it can't, creates a phone number contact
		/// which it adds to this contact address book and returns.  Note that newly
		/// created contacts are added to this contact book I.e. future calls to
		/// this routine will also find them.
		/// </summary>
		/// <param name="contact_search_string"></param>
		/// <returns>An existing near-enough match or a new phone number contact.
		/// Never returns null.</returns>
		public ICommunicationContact GetContact(string contact_search_string, bool include_real_contacts, bool include_fake_contacts)
		{
			// Blank or whitespace-only input gives a fresh UnknownContact that is not stored, so
			// each such call returns a new object.
			if (contact_search_string == null || contact_search_string.Trim() == "")
			{
				return new UnknownContact();
			}

			ICommunicationContact contact = FindContact(contact_search_string, include_real_contacts, include_fake_contacts);
			if (contact == null)
			{
				foreach (ICommunicationContact c in List)
				{
					bool highConfidence;
					if ((c is UserSpecifiedContact) && c.IsMatch(contact_search_string, out highConfidence) && highConfidence)
					{
						return c;
					}
				}
				// Storing the new contact means repeated lookups of the same text return this same
				// instance instead of building another.
				contact = new UserSpecifiedContact(contact_search_string);
				// Add it to our address book so that a subsequent call to FindContact
				// will find it too.
				Add(contact);
			}
			return contact;
		}

        /// <summary>
        /// Determine if we have a real person status in our 
        /// cache of contacts.  True if we have the person else false.
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public bool ContainsRealPerson(string login)
        {
            return FindRealPerson(login) != null;
        }

        /// <summary>
        /// Determine if we have a robot status in our 
        /// cache of robot contacts.  True if we have the robot else false.
        /// </summary>
        /// <param name="robotId"></param>
        /// <returns></returns>
        public bool ContainsRobotPerson(string robotId)
        {
            return FindRobotPerson(robotId) != null;
        }

        /// <summary>
        /// Determine if we have a contact in our contact cache.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool ContainsContact(ICommunicationContact contact)
        {
            foreach (ICommunicationContact c in List)
            {
                // Matching is by UniqueId, not by the Equals that Add uses, so a different object
                // with the same UniqueId counts as present.
                if (c.UniqueId == contact.UniqueId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A convenience routine to "IsNearby" so that it fires events properly.
        /// </summary>
        /// <param name="login"></param>
        public void SetRealPersonNearbyStatus(string login, bool nearby)
        {
            RealPersonContact person = FindRealPerson(login);
            // The event fires only when the flag actually changes. Unknown logins are ignored.
            if (person != null && person.IsNearby != nearby)
            {
                person.IsNearby = nearby;
                fireChange(ModificationType.Modified, person);
            }
        }

		/// <summary>
		/// A convenience routine to "Visible" so that it fires events properly.
		/// </summary>
		/// <param name="robot"></param>
		public void UpdateRobotContactFrom(RobotSummary robot, bool visible)
		{
			RobotContact rc = FindRobotPerson(robot.RobotId);
			if (rc != null)
			{
				// Modified fires whenever the robot is found, whether or not UpdateFrom changed
				// anything. Unknown robot ids are ignored.
				rc.UpdateFrom(robot, visible);
				fireChange(ModificationType.Modified, rc);
			}
		}

    	/// <summary>
		/// Use given details to update existing contact or create
		/// a new one.
		/// </summary>
		/// <param name="newPersonDetails"></param>
		public void UpdateRealPersonContact(RealPersonContact newPersonDetails)
		{
			// First delete the old contact. //
			RealPersonContact old = FindRealPerson(newPersonDetails.Login);
			// Removing first keeps at most one entry for this person. A person who is no longer
			// connected ends up removed and not re-added.
			if (old != null)
			{
				List.Remove(old);
				fireChange(ModificationType.Removed, old);
			}
			// Now add a new one - but only if they are connected.
			if (newPersonDetails.IsConnected)
			{
				List.Add(newPersonDetails);
				fireChange(ModificationType.Added, newPersonDetails);
			}
		}

		/// <summary>
		/// Returns an existing contact matching the given details string, or if
		/// none is found, creates a new contact using those fields.  The newly
		/// created contact is not added to this contact book.
		/// </summary>
		/// <param name="details">A phone number or an email address to identify the
		/// contact by.  If an @ is present then the contact is assumed to be an
		/// email address but no validation is currently done of the form of the
		/// email address.</param>
		/// <param name="display_name">This display name will be given to the newly
		/// created contact.</param>
		/// <returns></returns>
		public ICommunicationContact GetContactByDetails(string details, string display_name)
		{
			// Search our address book for any contact which matches the given
			// details. //
			foreach (ICommunicationContact c in List)
			{
				// Either field may match, and the first contact in list order that matches is
				// returned.
				if (c.PhoneNumber == details || c.EmailAddress == details)
				{
					return c;
				}
			}
			// No match found. //
			UserSpecifiedContact new_contact;
			// Any "@" makes it an email address. For example "desk@x" becomes the EmailAddress and
			// "0123 456" becomes the PhoneNumber.
			if (details.Contains("@"))
			{
				new_contact = new UserSpecifiedContact(display_name, details, null);
			}
			else
			{
				new_contact = new UserSpecifiedContact(display_name, null, details);
			}
			// Note: don't add to this precious address book as the user didn't
			// select it by name.
			return new_contact;
		}

		/// <summary>
		/// Checks whether the given robot is visible or not. Returns false if the
		/// robot can't be found.
		/// </summary>
		/// <param name="robotId"></param>
		public bool IsRobotVisible(string robotId)
		{
			RobotContact rc = findRobotPerson(robotId);
			// Absent robots report as not visible rather than throwing.
			return (rc == null) ? false : rc.Visible;
		}

    }
}
