using System;

namespace PriteDor.Data {
	/// <summary>
	/// Open flags as they're passed to SQLite's sqlite3_open_v2
	/// </summary>
	[Flags]
	public enum SQLiteOpenFlags {
		ReadOnly = 1,
		ReadWrite = 2,
		Create = 4,
		/// <summary>
		/// Values are bit flags and may be combined; ReadOnly and ReadWrite are mutually exclusive
		/// choices.
		/// </summary>
		NoMutex = 0x8000,
		FullMutex = 0x10000,
		SharedCache = 0x20000,
		PrivateCache = 0x40000,
		ProtectionComplete = 0x00100000,
		ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
		ProtectionNone = 0x00400000
	}
}
