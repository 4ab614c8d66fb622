/*
 * A column's name and CLR type; inserts use the type for each parameter.
 */
using System;

namespace Shared.Storage.Databases
{
	public class DbColumn
	{
		public string Name { get; private set; }

		public Type Type { get; private set; }

		public static DbColumn Create<T>(string name)
		{
			return new DbColumn { Name = name, Type = typeof(T) };
		}
	}
}
