using System;

namespace Shared.Storage.DatabaseVersioning
{
	/// <summary>
	/// The newest version known to the program that last updated a database name.
	/// </summary>
	public class DatabaseLastUseRow
	{
		/// <summary>
		/// A version above the program's makes the check return NewerThanProgram.
		/// </summary>
		public Version Version { get; set; }

		public byte[] Timestamp { get; set; }
	}
}
