/*
 * Entry point for the server executable: it parses the command line, picks where the settings file
 * lives, and builds a WebHostController from those settings. When not running interactively it
 * hands the controller to WindowsServiceHelper.Run. Otherwise it handles the stop, uninstall,
 * install, start and console-host flags in that fixed order, relaunching itself elevated whenever
 * an action runs without admin rights. It returns 0 on success, -2 if the settings cannot be
 * prepared, and -1 if a later step fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Server.Shell;

namespace Oblatix.ManicTime.Server.Shell
{
    public class Program
    {
        /// <summary>
        /// RunAsAdmin compares Win32Exception.NativeErrorCode with this value to detect that the
        /// user declined the elevation prompt.
        /// </summary>
        private const int Win32ErrorCanceledByUser = 1223;

        private static int Main( string[] args )
        {
            TaskProfiler.Initialize( Stopwatch.StartNew() );

            var startupArguments = new ServerStartupArguments( args );

            var returnCode = Start( startupArguments );

            // RunAsAdmin appends " wait" to the arguments of the elevated copy it launches, so
            // that copy's console pauses here before it exits.
            if ( startupArguments.Wait )
            {
                Console.WriteLine();
                Console.WriteLine( "Press any key to continue..." );
                Console.ReadKey( true );
            }

            return returnCode;
        }

        private static int Start( ServerStartupArguments startupArguments )
        {
            GlobalAppSettings appSettings;
            try
            {
                // An ".install" file next to the executable selects the shared program-data folder
                // (ManicTime\Server) for settings. Without it, the settings file sits beside the
                // executable.
                var isInstalledWindowsService = File.Exists( Path.Combine( Paths.ApplicationDir, ".install" ) );

                var appSettingsFilePath = isInstalledWindowsService
                    ? Path.Combine(
                        Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
                        "ManicTime", "Server", "ManicTimeServerSettings.json" )
                    : Path.Combine( Paths.ApplicationDir, "ManicTimeServerSettings.json" );

                // Paths.ApplicationSettingsDir is static state. It is assigned, and the folder
                // created if absent, before GlobalAppSettings is constructed.
                Paths.ApplicationSettingsDir = Path.GetDirectoryName( appSettingsFilePath );
                if ( !Directory.Exists( Paths.ApplicationSettingsDir ) )
                {
                    Directory.CreateDirectory( Paths.ApplicationSettingsDir );
                }

                appSettings = new GlobalAppSettings( appSettingsFilePath );
            }
            catch ( Exception x )
            {
                // Any failure while locating or loading settings returns -2, which keeps it
                // separate from the -1 used for later failures.
                Console.WriteLine( x );
                return -2;
            }

            var controller = new WebHostController( appSettings );

            //WindowsService
            if ( !Environment.UserInteractive )
            {
                // This branch is outside the try below, so exceptions from ResetWorkingDirectory,
                // Initialize or Run are not caught by this method.
                controller.ResetWorkingDirectory();
                controller.Initialize();
                WindowsServiceHelper.Run( controller );
                return 0;
            }

            try
            {
                // Initialize runs before any flag is handled, so even an interactive run with no
                // flags initializes the controller.
                controller.Initialize();

                //Stop
                if ( startupArguments.Stop )
                {
                    // When the process is not admin, it relaunches itself elevated with the same
                    // arguments and returns 0. The elevated copy then performs this and every
                    // later flag, so "stop start" elevates once at stop. If the relaunch fails for
                    // a reason other than cancellation, the action is attempted in this process.
                    if ( !RunningAsAdmin() )
                    {
                        if ( RunAsAdmin( startupArguments ) )
                        {
                            return 0;
                        }
                    }
                    if ( !WindowsServiceHelper.Stop() )
                    {
                        return -1;
                    }
                }

                //Uninstall
                if ( startupArguments.Uninstall )
                {
                    if ( !RunningAsAdmin() )
                    {
                        if ( RunAsAdmin( startupArguments ) )
                        {
                            return 0;
                        }
                    }
                    if ( !WindowsServiceHelper.Uninstall() )
                    {
                        return -1;
                    }
                }

                //Install
                if ( startupArguments.Install )
                {
                    if ( !RunningAsAdmin() )
                    {
                        if ( RunAsAdmin( startupArguments ) )
                        {
                            return 0;
                        }
                    }
                    // Uninstall is handled before install, so passing both removes the service and
                    // then installs it again.
                    if ( !WindowsServiceHelper.Install() )
                    {
                        return -1;
                    }
                }

                //Start
                if ( startupArguments.Start )
                {
                    if ( !RunningAsAdmin() )
                    {
                        if ( RunAsAdmin( startupArguments ) )
                        {
                            return 0;
                        }
                    }
                    if ( !WindowsServiceHelper.Start() )
                    {
                        return -1;
                    }
                }

                //ConsoleHost
                if ( startupArguments.ConsoleHost )
                {
                    ConsoleWriter.Info( "Starting console host..." );

                    // The process waits for Esc only when Start returns a non-empty message. A
                    // null or empty message goes straight to Stop.
                    var startMessage = controller.Start( true, startupArguments );

                    if ( !string.IsNullOrEmpty( startMessage ) )
                    {
                        Console.WriteLine( "Press Esc to stop." );
                        ConsoleKeyInfo cki;
                        do
                        {
                            // ReadKey(true) does not echo the key, and every key except Esc is
                            // ignored.
                            cki = Console.ReadKey( true );
                        }
                        while ( cki.Key != ConsoleKey.Escape );
                    }

                    ConsoleWriter.Info( "Stopping..." );
                    controller.Stop();
                    ConsoleWriter.Info( "Stopped." );
                }

                // Also reached when no flag was given, in which case only Initialize has run.
                return 0;
            }
            catch ( Exception x )
            {
                ApplicationLog.WriteError( x );
                Console.WriteLine( x );
                return -1;
            }
        }

        private static bool RunningAsAdmin()
        {
            // This checks whether the current token is in the Administrators role. Under UAC, an
            // admin account that is not elevated gets false.
            return new WindowsPrincipal( WindowsIdentity.GetCurrent() ).IsInRole( WindowsBuiltInRole.Administrator );
        }

        private static bool RunAsAdmin( ServerStartupArguments startupArguments )
        {
            try
            {
                // The "runas" verb asks Windows to start this same executable elevated, which
                // shows the UAC prompt.
                var processInfo = new ProcessStartInfo
                {
                    Arguments = startupArguments.Arguments + " wait",
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Verb = "runas"
                };
                // This blocks until the elevated copy exits. Its exit code is not read, so true is
                // returned whatever that copy did.
                Process.Start( processInfo ).WaitForExit();
                return true;
            }
            catch ( Win32Exception x )
            {
                ApplicationLog.WriteError( x );
                // Cancellation returns true, so the caller exits with 0 instead of retrying
                // without elevation. Other Win32 errors return false and the caller tries the
                // action itself. Exceptions of other types reach Start's catch and give -1.
                if ( x.NativeErrorCode == Win32ErrorCanceledByUser )
                {
                    ConsoleWriter.Error( "Canceled by user." );
                    return true;
                }
                return false;
            }
        }
    }
}
