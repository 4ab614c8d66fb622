namespace Shared.Storage.Timelines.ChangeLogs.Indexes
{
	/// <summary>
	/// An entry of an entity-change index; BaseState only in the by-type-and-id index.
	/// </summary>
	public class ChangeLogEntityChangeRow
	{
		public int EntityId { get; set; }

		public int CurrentChangeSequence { get; set; }

		public int CurrentChangeType { get; set; }

		/// <summary>
		/// Not filled by the by-entity-id index, so callers reading that index must not rely on it.
		/// </summary>
		public byte[] BaseState { get; set; }
	}
}
