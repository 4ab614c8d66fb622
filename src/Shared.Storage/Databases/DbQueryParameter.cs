using System;

namespace Shared.Storage.Databases
{
	public class DbQueryParameter
	{
		public string Name { get; private set; }

		public object Value { get; private set; }

		/// <summary>
		/// The value's declared type: a null goes out typed by it where the type asks (a byte[] as binary).
		/// </summary>
		public Type Type { get; private set; }

		/// <summary>
		/// The type comes from T, not from the value, so a null still has one:
		/// Create&lt;byte[]&gt;("Data", null) goes out as binary.
		/// </summary>
		public static DbQueryParameter Create<T>(string name, T value)
		{
			return Create(name, value, typeof(T));
		}

		public static DbQueryParameter Create(string name, object value, Type type)
		{
			return new DbQueryParameter { Name = name, Value = value, Type = type };
		}
	}
}
