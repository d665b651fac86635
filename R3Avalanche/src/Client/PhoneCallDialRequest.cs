using System;

namespace R3.Avalanche.Client
{
	/// <summary>
	/// Dialing out from the phone from within the exercise.
	/// </summary>
    public class PhoneCallDialRequest : EventArgs
    {
        /// <summary>
		/// In this case we're calling a real person.
        /// </summary>
		public RealPersonContact RealPerson { get; private set; }

		/// <summary>
		/// In this case we're calling a fake person.
		/// </summary>
		public ICommunicationContact FakePerson { get; private set; }

        /// <summary>
        /// Constructor for a dial request.
        /// </summary>
		/// <param name="realPerson">The real callee (if known).</param>
		/// <param name="fakePerson">The fake callee if known, </param>
        public PhoneCallDialRequest(RealPersonContact realPerson, ICommunicationContact fakePerson)
        {
			// Either callee may be null. The factories set exactly one.
			RealPerson = realPerson;
            FakePerson = fakePerson;
        }

		/// <summary>
		/// Factory method for creating a dial request for a real person.
		/// </summary>
		/// <param name="contact">The contact to announce should be calling.</param>
		public static PhoneCallDialRequest CreateForRealPerson(RealPersonContact contact)
		{
			return new PhoneCallDialRequest(contact, null);
		}

		/// <summary>
		/// Factory method for creating a dial request for a fake person.
		/// </summary>
		public static PhoneCallDialRequest CreateForFakePerson(ICommunicationContact contact)
		{
			return new PhoneCallDialRequest(null, contact);
		}

		/// <summary>
		/// Get a name tag for who the user will be calling.  Useful for debugging
		/// messages.
		/// </summary>
		public override string ToString()
		{
			// When both are set, the fake person wins. With neither, "Unknown" is returned so
			// debug messages never show an empty name.
			if (FakePerson == null)
			{
                if (this.RealPerson == null) 
                {
                    return "Unknown";
                }
                return RealPerson.ToString();
			}
			else
			{
				return FakePerson.ToString();
			}
		}
    }
}
