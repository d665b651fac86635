/*
 * Simple holder pairing a text label with an integer value.
 */
using System;

namespace R3.Avalanche
{
	public class TextWithInt
	{
		public String Text { get; set; }
		public Int32 Int { get; set; }
	}
}
