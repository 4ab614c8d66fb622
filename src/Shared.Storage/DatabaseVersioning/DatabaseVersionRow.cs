using System;

namespace Shared.Storage.DatabaseVersioning
{
	/// <summary>
	/// The version a database name is at, as its Registry row holds it.
	/// </summary>
	public class DatabaseVersionRow
	{
		/// <summary>
		/// No row means Create. A version above the program's means NewerThanProgram.
		/// </summary>
		public Version Version { get; set; }

		public byte[] Timestamp { get; set; }
	}
}
