namespace Shared.Storage.Timelines
{
	public class ChangeLogRow
	{
		public string ChangeLogKey { get; set; }

		public string State { get; set; }

		/// <summary>
		/// The token UpdateChangeLog checks; keep the one from the last read.
		/// </summary>
		public byte[] Timestamp { get; set; }
	}

	public class ChangeRow
	{
		public int LastSequence { get; set; }

		/// <summary>
		/// Points at a ContentRow of the same change log.
		/// </summary>
		public int ContentId { get; set; }
	}

	public class ContentRow
	{
		public int ContentId { get; set; }

		public byte[] Content { get; set; }
	}

	/// <summary>
	/// An entry of a change log's entity source map; reads fill the columns they select.
	/// </summary>
	public class EntitySourceMapRow
	{
		public int EntityTypeId { get; set; }

		public string EntitySourceId { get; set; }

		public int EntityId { get; set; }

		public int CurrentChangeSequence { get; set; }
	}
}
