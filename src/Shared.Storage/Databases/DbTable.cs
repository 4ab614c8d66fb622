/*
 * A table name with its ordered columns; insert rows give their values in this column order.
 */
namespace Shared.Storage.Databases
{
	public class DbTable
	{
		public string Name { get; private set; }

		public DbColumn[] Columns { get; private set; }

		public static DbTable Create(string name, params DbColumn[] columns)
		{
			return new DbTable { Name = name, Columns = columns };
		}
	}
}
