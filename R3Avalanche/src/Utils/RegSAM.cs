/*
 * Registry access-right flags. Read's low bits 0x19 combine QueryValue, EnumerateSubKeys and
 * Notify; Write's 0x6 combines SetValue and CreateSubKey; Execute equals Read.
 */
using System;

namespace R3.Avalanche.Utils
{
	[Flags()]
	public enum RegSAM
	{
		QueryValue			= 0x0001,
		SetValue			= 0x0002,
		CreateSubKey		= 0x0004,
		EnumerateSubKeys	= 0x0008,
		Notify				= 0x0010,
		CreateLink			= 0x0020,
		WOW64_32Key			= 0x0200,
		WOW64_64Key			= 0x0100,
		WOW64_Res			= 0x0300,

		Read				= 0x20019,
		Write				= 0x20006,
		Execute				= Read,
		AllAccess			= 0xf003f
	}
}
