/*
 * Defines the event-argument types raised when people, connected users, roles or locations change,
 * the RoleException used for assignment conflicts, and ParticipantList, which keeps an ordered
 * list of login strings. ParticipantList raises PeopleChanged after each successful add or delete.
 * Its array and list readers return copies, while GetEnumerator walks the live list. It can be
 * persisted through ISerializable under the key "people" or through protobuf as member 1, and both
 * paths carry only that one field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Immutable payload for PeopleChanged: the kind of change and the login it applies to.
	/// </summary>
	public class PeopleChangeArgs : EventArgs
	{
		private PeopleChangeType changeType;
		private string login;

		public PeopleChangeArgs(PeopleChangeType changeType, string login)
		{
			this.changeType = changeType;
			this.login = login;
		}

		public PeopleChangeType ChangeType { get { return changeType; } }
		public string Login { get { return login; } }
	}
    /// <summary>
    /// Payload for ConnectedUsersInfo.UsersConnectedChanged; IsReady is the user's readiness as
    /// read at the moment the event was raised.
    /// </summary>
    public class UsersConnectedChangeArgs : EventArgs
    {
        private ModificationType changeType;
        private string login;
        private bool isReady;

        public UsersConnectedChangeArgs(ModificationType changeType, string login, bool isReady)
        {
            this.changeType = changeType;
            this.login = login;
            this.isReady = isReady;
        }

        public ModificationType ChangeType { get { return changeType; } }
        public string Login { get { return login; } }
        public bool IsReady { get { return isReady; } }
    }
    /// <summary>
    /// Immutable payload naming a role title and the kind of change made to it.
    /// </summary>
    public class RolesChangeArgs : EventArgs
    {
        private RolesChangeType changeType;
        private string roleTitle;

        public RolesChangeArgs(RolesChangeType changeType, string roleTitle)
        {
            this.changeType = changeType;
            this.roleTitle = roleTitle;
        }

        public RolesChangeType ChangeType { get { return changeType; } }
        public string RoleTitle { get { return roleTitle; } }
    }
    /// <summary>
    /// Immutable payload naming a location and the kind of change made to it.
    /// </summary>
    public class LocationsChangeArgs : EventArgs
    {
        private LocationsChangeType changeType;
        private string locationName;

        public LocationsChangeArgs(LocationsChangeType changeType, string locationName)
        {
            this.changeType = changeType;
            this.locationName = locationName;
        }

        public LocationsChangeType ChangeType { get { return changeType; } }
        public string LocationName { get { return locationName; } }
    }

	[Serializable]
	public class RoleException : Exception
	{
		public RoleException() : base() { }
		public RoleException(string message) : base(message) { }
		public RoleException(string message, Exception innerException) : base(message, innerException) { }
		/// <summary>
		/// Lets binary serialization rebuild the exception from the base Exception data alone.
		/// </summary>
		protected RoleException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context)
		{
			// no custom fields
		}


	}

	//
	// Holds the logins of all users associated with the scenario.
	//
	[ProtoContract]
	[Serializable]
	public class ParticipantList : IParticipantList, ISerializable
	{
		public event System.EventHandler<PeopleChangeArgs> PeopleChanged;

		/// <summary>
		/// Insertion order is kept. AddPerson keeps entries unique, but the list constructor copies
		/// its input as-is, so duplicates passed in there stay.
		/// </summary>
		[ProtoMember(1)]
		private List<string> people;

		// the following defines the serialization behavior for the data that isn't conducive for 
		// reproducing by hand.

		protected ParticipantList(SerializationInfo info, StreamingContext context)
		{
			// Must use the same key that GetObjectData writes; if the key is absent, GetValue
			// throws SerializationException.
			people = (List<string>)info.GetValue("people", typeof(List<string>));
		}

		/// <summary>
		/// Only callers granted the serialization formatter permission may extract the data.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("people", people);
		}

		//
		// default constructor
		//
		public ParticipantList()
		{
            people = new List<string>(); // empty list of people
        }

        //
        // Initialize from a list of person "logins"
        //
      
		public ParticipantList(List<string> logins)
		{
			// Copies the given list, so later changes to the caller's list do not reach this
			// object; a null list makes the List constructor throw ArgumentNullException.
			people = new List<string>(logins);
		}

        //
        // copy constructor
        //
        public ParticipantList(ParticipantList reference) : this()
        {
            // Copies entries into the fresh list created by this(), so the two objects can change
            // independently afterwards.
            foreach (var person in reference.people) people.Add(person);
        }

        
		#region Methods

		/// <summary>
		/// Does nothing when there are no subscribers, so adds and deletes work without any
		/// listener attached.
		/// </summary>
		private void firePeopleChangeEvent(PeopleChangeType changeType, string login)
		{
			if (PeopleChanged != null)
			{
				PeopleChanged(this, new PeopleChangeArgs(changeType, login));
			}
		}

		//
		// throws a RoleException if the person was already added
		// 
		public void AddPerson(string login)
		{
			// This is a linear, case-sensitive search, so "Ann" and "ann" are different logins. A
			// duplicate add raises no event and throws instead.
			if (!people.Contains(login))
			{
				people.Add(login);
				firePeopleChangeEvent(PeopleChangeType.PersonAdded, login);
				return;
			}
			throw new RoleException(String.Format("Person '{0}' already added", login));
		}

		public bool ContainsPerson(string login)
		{
			return (people.Contains(login));
		}


		/// <summary>
		/// Absent logins are ignored and raise no event; List.Remove drops only the first match.
		/// </summary>
		public void DeletePerson(string login)
		{
			if (people.Contains(login))
			{
				people.Remove(login);
				firePeopleChangeEvent(PeopleChangeType.PersonDeleted, login);
			}
		}

		public int Count { get { return people.Count; } }


		//
		// returns the people as a string array
		// 
		public String[] ToStringArray()
		{
			// List.ToArray returns a new array, so callers cannot alter the stored logins through
			// it.
			return people.ToArray();			
		}

        public List<string> ToStringList()
        {
            return new List<string>(people);
        }

		/// <summary>
		/// Return the logins of all people involved.
		/// </summary>
		/// <returns>a copy of the internal list of logins</returns>
		public String[] GetPeopleInvolved()
		{
			String[] all_people = new string[people.Count];
			people.CopyTo(all_people, 0);
			return all_people;
		}

		/// <summary>
		/// Enumerates the live list rather than a copy; adding or deleting a person during the loop
		/// makes the enumerator throw InvalidOperationException.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return people.GetEnumerator();
		}

		// returns information about all people involved.
		// 
		public override string ToString()
		{
			// For logins "a" and "b", the result is the heading line, a dash line, "a", "b", then
			// a closing dash line, each ending in a newline.
			string roleString = "People involved\n" + "---------------------------------\n";
			foreach (string login in people)
			{
				roleString += login + "\n";
			}
			roleString += "---------------------------------\n";
			return roleString;
		}

		//
		// return a clone of this object (so the clone can be manipulated
		// without changing the internals of this object).
		//
		public object Clone()
		{
			// Goes through the copy constructor, so only the logins are copied; PeopleChanged
			// subscribers are not carried over to the clone.
			return new ParticipantList(this);
		}

		#endregion

		/// <summary>
		/// Pairs a role title with a count of positions. Only the count can change after
		/// construction.
		/// </summary>
		[Serializable]
		internal class RoleAvailabilityEntry : ICloneable
		{
			private string title;
			private int numPositions;

			public RoleAvailabilityEntry(string title, int num_positions)
			{
				this.title = title;
				this.numPositions = num_positions;
			}

			public object Clone()
			{
				// A memberwise copy is enough here because the fields are a string and an int, so
				// changing the clone's count leaves the original untouched.
				return MemberwiseClone();
			}

			#region Properties

			public int NumPositions
			{
				get { return numPositions; }
				set { numPositions = value; }
			}
			public string RoleTitle { get { return title; } }

			public override string ToString()
			{
				return String.Format("Role: {0}  ({1} positions) \n", title, numPositions);
			}

			#endregion
		}
	}
}
