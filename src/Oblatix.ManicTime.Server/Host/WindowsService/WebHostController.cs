/*
 * Builds the dependency container and runs the HTTP listener around it. Initialize must come
 * before Start. It registers the settings, the temp file handler, the assembly's modules and one
 * database service provider per connection, then builds the container and runs every database
 * updater. Start hands that container to a WebRequestHandler and accepts requests on a background
 * loop until Stop closes the listener and disposes the container.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Server.Handlers;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Server.Shell;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;

namespace Oblatix.ManicTime.Server.Host.WindowsService
{
    public class WebHostController
    {
        /// <summary>
        /// These are the five connections Initialize wires up. Each name is looked up in the
        /// settings under itself first and then under its type, as GetDatabaseSetting does.
        /// </summary>
        private static readonly (string Name, string Type)[] DatabaseConnections =
        {
            ("Timeline", DatabaseTypes.Other),
            ("Document", DatabaseTypes.Other),
            ("ChangeLogIndex", DatabaseTypes.Other),
            ("ActivityReport", DatabaseTypes.Reporting),
            ("GroupReport", DatabaseTypes.Reporting)
        };

        private readonly GlobalAppSettings _appSettings;
        private HttpListener _listener;

        public IContainer Container { get; private set; }

        public WebHostController(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public void ResetWorkingDirectory()
        {
            Directory.SetCurrentDirectory(Paths.ApplicationDir);
        }

        public void Initialize()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_appSettings).As<IGlobalAppSettingsSnapshot>();
            builder.RegisterType<TempFileHandler>().SingleInstance();
            builder.RegisterAssemblyModules(typeof(WebHostController).Assembly);

            // Candidates are concrete classes of this assembly that implement
            // IDatabaseServiceProvider and carry DatabaseServiceProviderAttribute. A class without
            // the attribute is ignored.
            var serviceProviders = typeof(WebHostController).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IDatabaseServiceProvider).IsAssignableFrom(t))
                .Select(t => new { Type = t, Attribute = t.GetCustomAttribute<DatabaseServiceProviderAttribute>() })
                .Where(p => p.Attribute != null)
                .ToArray();
            foreach (var connection in DatabaseConnections)
            {
                // Without a provider setting, the connection uses "SQLite".
                var databaseName = _appSettings.GetDatabaseSetting(connection.Name, connection.Type, "provider") ?? "SQLite";
                // The database name matches case-insensitively and the connection name exactly. If
                // several fit, the first match wins.
                var serviceProvider = serviceProviders.FirstOrDefault(p =>
                    string.Equals(p.Attribute.DatabaseName, databaseName, StringComparison.OrdinalIgnoreCase) &&
                    p.Attribute.DatabaseConnectionName == connection.Name);
                if (serviceProvider == null)
                {
                    // A connection with no matching provider stops initialization before the
                    // container is built.
                    throw new InvalidOperationException(string.Format("No database service provider for database '{0}' and connection '{1}'.", databaseName, connection.Name));
                }
                ((IDatabaseServiceProvider) Activator.CreateInstance(serviceProvider.Type)).RegisterServices(builder);
            }

            Container = builder.Build();

            // Updaters run right after the build and before any request is served.
            foreach (var updater in Container.Resolve<IDatabaseUpdater[]>())
            {
                updater.Update();
            }
        }

        /// <summary>
        /// Starts the HTTP listener at the settings' url; returns the message that says where it listens.
        /// </summary>
        public string Start(bool consoleHost, ServerStartupArguments arguments)
        {
            var handler = new WebRequestHandler(Container, _appSettings);
            _listener = new HttpListener();
            _listener.Prefixes.Add(_appSettings.Url);
            _listener.Start();
            // This is not awaited: the accept loop runs on the thread pool, and Start returns once
            // the listener is started.
            Task.Run(() => Listen(_listener, handler));

            var message = string.Format("Listening on {0}", _appSettings.Url);
            ApplicationLog.WriteInfo(message);
            if (consoleHost)
            {
                ConsoleWriter.Info(message);
            }
            return message;
        }

        public void Stop()
        {
            // The null checks let Stop run before Start. Closing the listener makes the pending
            // GetContextAsync throw, which ends Listen.
            _listener?.Close();
            _listener = null;
            Container?.Dispose();
        }

        private static async Task Listen(HttpListener listener, WebRequestHandler handler)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception x) when (x is HttpListenerException || x is ObjectDisposedException || x is InvalidOperationException)
                {
                    // A closed or stopped listener raises these exceptions, so the loop ends
                    // quietly. Any other exception faults the loop task.
                    return;
                }
                // Each request is handed off without awaiting it, so requests are handled
                // concurrently while the loop accepts the next one.
                _ = Task.Run(() => handler.Handle(context));
            }
        }
    }
}
