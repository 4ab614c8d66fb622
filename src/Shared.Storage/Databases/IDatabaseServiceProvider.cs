/*
 * Something that registers its database services on an Autofac builder.
 */
using Autofac;

namespace Shared.Storage.Databases
{
	public interface IDatabaseServiceProvider
	{
		void RegisterServices(ContainerBuilder builder);
	}
}
