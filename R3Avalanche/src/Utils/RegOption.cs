using System;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Values equal the native registry options; NonVolatile is 0, so it is the default.
	/// </summary>
	[Flags()]
	public enum RegOption
	{
		NonVolatile	= 0, // Key is preserved when system is rebooted
		Volatile	= 1, // Key is not preserved when system is rebooted
		CreateLink	= 2, // Created key is a symbolic link
		BackupRestore = 4, // Open for backup or restore special access rules privilege required
		OpenLink	= 8 // Open symbolic link
	}
}
