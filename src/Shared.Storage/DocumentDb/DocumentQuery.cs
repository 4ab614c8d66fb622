namespace Shared.Storage.DocumentDb
{
	/// <summary>
	/// Documents of a type, narrowed by each list that is set.
	/// </summary>
	public class DocumentQuery
	{
		/// <summary>
		/// A null list does not narrow. Each value becomes a parameter: Id1, Id2, and so on.
		/// </summary>
		public string[] Ids { get; set; }

		public string[] Keys { get; set; }

		public string[] Indexes { get; set; }

		public string[] Owners { get; set; }

		/// <summary>
		/// Added as a parameter only when set.
		/// </summary>
		public byte[] Timestamp { get; set; }
	}
}
