/*
 * A disposable database connection that adds no members of its own.
 */
using System;

namespace Shared.Storage.Databases
{
	public interface IDatabaseConnection : IDisposable
	{
	}
}
