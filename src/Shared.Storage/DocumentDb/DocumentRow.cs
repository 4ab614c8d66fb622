/*
 * A stored document row; SqlDocumentDatabase gives it a new Timestamp on each create and update.
 */
using System;

namespace Shared.Storage.DocumentDb
{
	public class DocumentRow
	{
		public string Id { get; set; }

		public string Key { get; set; }

		public string IndexValue { get; set; }

		public string Owner { get; set; }

		public DateTime UpdatedUtcTime { get; set; }

		public byte[] Timestamp { get; set; }

		/// <summary>
		/// Null when read without content.
		/// </summary>
		public byte[] Content { get; set; }
	}
}
