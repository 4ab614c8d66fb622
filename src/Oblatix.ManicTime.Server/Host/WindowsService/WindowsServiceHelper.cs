/*
 * Every public job signals failure by returning false after writing the reason to the console, and
 * Fail also logs the exception. Install and Uninstall shell out to sc.exe through
 * RunServiceManager, Start and Stop share Control, and Run hosts a WebHostController inside the
 * nested ServiceBase class. Run needs a controller whose Initialize has already been called,
 * because OnStart only calls Start, which uses the built container.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Server.Shell;

namespace Oblatix.ManicTime.Server.Host.WindowsService
{
    /// <summary>
    /// The Windows service: installed and removed through the service manager (sc.exe), started and stopped through
    /// ServiceController, run through ServiceBase. Each job returns false and writes why when it fails.
    /// </summary>
    public static class WindowsServiceHelper
    {
        public const string ServiceName = "ManicTimeServer";
        private const string SettingsFileName = "ManicTimeServerSettings.json";

        /// <summary>
        /// Registers the service, marks the program folder as installed (.install) and puts the settings
        /// where an installed service reads them (the common application data folder).
        /// </summary>
        public static bool Install()
        {
            // Each sc.exe token is a separate argument ("binPath=" and then its value). The
            // program path is quoted so that a folder with spaces stays one path, and start= auto
            // makes the service start with the system.
            if (!RunServiceManager("create", ServiceName, "binPath=", "\"" + Environment.ProcessPath + "\"", "start=", "auto", "DisplayName=", "ManicTime Server"))
            {
                return false;
            }
            try
            {
                // The settings file is copied only when none exists there yet, so settings already
                // in the common data folder survive a reinstall.
                var settingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ManicTime", "Server");
                Directory.CreateDirectory(settingsDir);
                if (!File.Exists(Path.Combine(settingsDir, SettingsFileName)))
                {
                    File.Copy(Path.Combine(Paths.ApplicationDir, SettingsFileName), Path.Combine(settingsDir, SettingsFileName));
                }
                // An empty .install file in the program folder marks this installation, and
                // Uninstall deletes it.
                File.WriteAllText(Path.Combine(Paths.ApplicationDir, ".install"), "");
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException)
            {
                return Fail("Could not put the settings of the installed service in place", x);
            }
            ConsoleWriter.Info("Service installed.");
            return true;
        }

        public static bool Uninstall()
        {
            if (!RunServiceManager("delete", ServiceName))
            {
                return false;
            }
            // The marker is removed only after sc.exe reports success, and File.Delete does
            // nothing when it is missing.
            File.Delete(Path.Combine(Paths.ApplicationDir, ".install"));
            ConsoleWriter.Info("Service uninstalled.");
            return true;
        }

        public static bool Start()
        {
            return Control(ServiceControllerStatus.Running, c => c.Start(), "started");
        }

        public static bool Stop()
        {
            return Control(ServiceControllerStatus.Stopped, c => c.Stop(), "stopped");
        }

        /// <summary>
        /// Runs the controller as the service until the service manager stops it.
        /// </summary>
        public static bool Run(WebHostController controller)
        {
            try
            {
                // ServiceBase.Run blocks until the service manager stops the service.
                ServiceBase.Run(new WebHostService(controller));
                return true;
            }
            catch (Exception x)
            {
                return Fail("Could not run the service", x);
            }
        }

        private static bool Control(ServiceControllerStatus status, Action<ServiceController> action, string done)
        {
            try
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    // If the service is already in the wanted state, nothing is sent and success
                    // is still reported.
                    if (controller.Status != status)
                    {
                        action(controller);
                        // Waits up to 60 seconds. A timeout, a service that is not installed, or a
                        // refused request lands in the catch below.
                        controller.WaitForStatus(status, TimeSpan.FromSeconds(60));
                    }
                }
            }
            catch (Exception x) when (x is InvalidOperationException || x is Win32Exception || x is System.ServiceProcess.TimeoutException)
            {
                return Fail(string.Format("Service {0} was not {1}", ServiceName, done), x);
            }
            ConsoleWriter.Info(string.Format("Service {0}.", done));
            return true;
        }

        private static bool RunServiceManager(params string[] arguments)
        {
            // Output is redirected so it can be logged and shown on failure, which needs
            // UseShellExecute set to false.
            var startInfo = new ProcessStartInfo("sc.exe") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // All output is read before WaitForExit so sc.exe cannot block on a full
                    // output pipe.
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // A non-zero exit code is the failure signal. The full command and its output
                    // go to the log, and the trimmed output goes to the console.
                    if (process.ExitCode != 0)
                    {
                        ApplicationLog.WriteInfo("sc.exe " + string.Join(" ", arguments) + ": " + output);
                        ConsoleWriter.Error(output.Trim());
                        return false;
                    }
                }
            }
            catch (Win32Exception x)
            {
                // A Win32Exception here means sc.exe itself could not be started.
                return Fail("Could not run sc.exe", x);
            }
            return true;
        }

        /// <summary>
        /// Returns false so that callers can end with return Fail(...).
        /// </summary>
        private static bool Fail(string message, Exception exception)
        {
            ApplicationLog.WriteError(exception);
            ConsoleWriter.Error(message + ": " + exception.Message);
            return false;
        }

        /// <summary>
        /// Adapts the controller to ServiceBase under the same name that Install registered.
        /// </summary>
        private class WebHostService : ServiceBase
        {
            private readonly WebHostController _controller;

            public WebHostService(WebHostController controller)
            {
                _controller = controller;
                ServiceName = WindowsServiceHelper.ServiceName;
            }

            protected override void OnStart(string[] args)
            {
                // Passing false keeps console output off. The start parameters from the service
                // manager become ServerStartupArguments.
                _controller.Start(false, new ServerStartupArguments(args));
            }

            protected override void OnStop()
            {
                _controller.Stop();
            }
        }
    }
}
