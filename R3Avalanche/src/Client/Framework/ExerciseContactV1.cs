/*
 * Contact record holding the person's name, email, agency, title, address and phone number.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	public class ExerciseContactV1 : ManagedItem
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Agency { get; set; }
		public string Title { get; set; }
		public string Address { get; set; }
		public string PhoneNumber { get; set; }
	}
}
