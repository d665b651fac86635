/*
 * Maps CommunicationMedium values to display strings and list positions by their position in
 * Enum.GetValues, so Descriptions must list its texts in the same order as the enum's values;
 * GetIndex and GetMedium are inverse lookups over that same ordering.
 */
using System;

namespace R3.Avalanche.Types
{
	public static class CommunicationMediumWrapper
	{
		public static string[] Descriptions =
		{
			"Phone Calls, Emails and Text Messages",
			"Just Phone Calls",
			"Just Emails",
			"Just Text Messages",
		};

		public static string GetDescription(CommunicationMedium communicationMedium)
		{
			var index = GetIndex(communicationMedium);
			if(index != -1)
			{
				return Descriptions[index];
			}
			throw new ArgumentOutOfRangeException("communicationMedium", communicationMedium, "This should be impossible");
		}

		/// <summary>
		/// Scans every enum value and keeps the last matching position, returning -1 only for a
		/// value the enum does not define, such as an integer cast to CommunicationMedium.
		/// </summary>
		public static int GetIndex(CommunicationMedium communicationMedium)
		{
			var index = -1;
			var values = Enum.GetValues(typeof (CommunicationMedium));
			for (var i = 0; i<values.Length; i++)
			{
				if((CommunicationMedium)values.GetValue(i) == communicationMedium)
				{
					index = i;
				}
			}
			return index;
		}

		/// <summary>
		/// An index outside the enum's value count makes Array.GetValue throw
		/// IndexOutOfRangeException.
		/// </summary>
		public static CommunicationMedium GetMedium(int index)
		{
			var values = Enum.GetValues(typeof (CommunicationMedium));
			return (CommunicationMedium) values.GetValue(index);
		}
	}
}
