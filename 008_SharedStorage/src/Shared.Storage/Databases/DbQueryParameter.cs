namespace Shared.Storage.Databases
{
	public class DbQueryParameter
	{
		public string Name { get; private set; }

		public object Value { get; private set; }

		public static DbQueryParameter Create(string name, object value)
		{
			return new DbQueryParameter { Name = name, Value = value };
		}
	}
}
