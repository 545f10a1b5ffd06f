/*
 * Installs or removes the driver, extension and APO packages found next to the executable, with
 * the pnputil work done by SetupComponent. Main dispatches on the first argument. Installing uses
 * either one flat layout in the base folder or one layout per subfolder. Uninstalling stops the
 * Windows audio service, removes the packages in the reverse of the install order and then starts
 * the service again.
 */
using System;
using System.ServiceProcess;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;

namespace CmApoDriverSetup
{
    class Program
    {
        /// <summary>
        /// Each message goes to the console and to trace listeners, tagged with this tool's prefix.
        /// </summary>
        static void DebugMessageWriteLine(string message)
        {
            Console.WriteLine(message);
            Trace.WriteLine("[CM][CmApoDriverSetup] " + message);
        }

        static void Main(string[] args)
        {
            // Only the first argument is read, and it is compared case-sensitively, so "Install"
            // ends in the unknown-argument branch.
            if (args == null || args.Length == 0)
            {
                DebugMessageWriteLine("Usage: CmApoDriverSetup.exe install");
                DebugMessageWriteLine("Usage: CmApoDriverSetup.exe uninstall");
                return;
            }
            // install
            if (args[0] == "install")
            {
                InstallDriverAndApo();
                return;
            }
            // uninstall
            else if (args[0] == "uninstall")
            {
                UninstallApoAndDriver();
                return;
            }
            else
            {
                DebugMessageWriteLine("Error: Unknown arguments.");
                return;
            }
        }

        static void InstallDriverAndApo()
        {
            // Enumerate previous versions folder.
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string[] previousFolders = Directory.GetDirectories(baseFolder);
            if (previousFolders.Length == 0)
            {
                DebugMessageWriteLine("No Apo or Driver Folder Found! baseFolder: " + baseFolder);
                return;
            }

            SetupComponent setup = new SetupComponent();
            // A Driver or Apo folder directly in the base folder selects the flat layout;
            // otherwise every subfolder is treated as a layout of its own. A missing component
            // folder is only logged and skipped by InstallComponent.
            if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Driver") || Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Apo"))
            {
                setup.InstallComponent("Driver", AppDomain.CurrentDomain.BaseDirectory + "Driver");
                setup.InstallComponent("Extension", AppDomain.CurrentDomain.BaseDirectory + @"Apo\01_EXTENSION");
                setup.InstallComponent("APO", AppDomain.CurrentDomain.BaseDirectory + @"Apo\02_APO");
            }
            else
            {
                foreach (string selected in previousFolders)
                {
                    setup.InstallComponent("Driver", selected + "\\Driver");
                    setup.InstallComponent("Extension", selected + "\\Apo\\01_EXTENSION");
                    setup.InstallComponent("APO", selected + "\\Apo\\02_APO");
                }
            }
            DebugMessageWriteLine("Sleeping 3000ms...");
            System.Threading.Thread.Sleep(3000);
            DebugMessageWriteLine("Program exits");
            return;
        }

        static void UninstallApoAndDriver()
        {
            // Wait 30s for audiosrv stop.
            var service = new ServiceController("Audiosrv");
            if (service.Status != ServiceControllerStatus.Stopped)
            {
                DebugMessageWriteLine("Stopping the Audiosrv service...");
                service.Stop();
            }
            // Status is cached, so each poll needs Refresh. After 30 one-second polls the
            // uninstall goes ahead even if the service is still stopping.
            for (var i = 30; service.Status != ServiceControllerStatus.Stopped && i > 0; i--)
            {
                System.Threading.Thread.Sleep(1000);
                service.Refresh();
            }

            // Uninstall APO & Driver
            SetupComponent setup = new SetupComponent();
            // The paths are relative to the executable's folder, so only the flat layout is
            // removed, APO first and Driver last.
            setup.UninstallComponent("APO", "Apo\\02_APO");
            setup.UninstallComponent("Extension", "Apo\\01_EXTENSION");
            setup.UninstallComponent("Driver", "Driver");

            // Try to start the `Audiosrv` service if it has stopped; one that is still stopping
            // can't be started.
            service.Refresh();
            if (service.Status == ServiceControllerStatus.Stopped)
            {
                DebugMessageWriteLine("Starting the Audiosrv service...");
                service.Start();
            }
        }
    }
}
