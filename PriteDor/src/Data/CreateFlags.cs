using System;

namespace PriteDor.Data {

	/// <summary>
	/// Combinable options; AllImplicit is the union of ImplicitPK and ImplicitIndex. The FTS values
	/// sit in higher bits so they can combine with the key options.
	/// </summary>
	[Flags]
	public enum CreateFlags {
		/// <summary>
		/// Use the default creation options
		/// </summary>
		None = 0,

		/// <summary>
		/// Create a primary key index for a property called 'Id' (case-insensitive).  
		/// This avoids the need for the [PrimaryKey] attribute.
		/// </summary>
		ImplicitPK = 1,

		/// <summary>
		/// Create indices for properties ending in 'Id' (case-insensitive).  
		/// This avoids the need for the [Indexed] attribute.
		/// Currently always on.
		/// </summary>
		ImplicitIndex = 2,

		/// <summary>
		/// Create a primary key for a property called 'Id' (case-insensitive).  
		/// Create an index for properties ending in 'Id' (case-insensitive).  
		/// </summary>
		AllImplicit = ImplicitPK | ImplicitIndex,

		/// <summary>
		/// When creating a property called 'Id', make it an
		/// auto incremented Primary Key as well.
		/// </summary>
		AutoIncPK = 4,

		/// <summary>
		/// Create virtual table using FTS3
		/// </summary>
		FullTextSearch3 = 0x100,

		/// <summary>
		/// Create virtual table using FTS4
		/// </summary>
		FullTextSearch4 = 0x200
	}
}
