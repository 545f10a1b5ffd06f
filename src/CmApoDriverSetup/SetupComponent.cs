/*
 * Installs and removes driver packages by running pnputil.exe for every .inf file found under a
 * component folder. InstallComponent passes each .inf path to pnputil to add and install it.
 * UninstallComponent first maps each .inf file name to the published name in the driver store,
 * then deletes by that name. The mapping comes from pnputil's driver enumeration, parsed once and
 * cached on the instance. Both paths read pnputil's output to its end and echo every line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CmApoDriverSetup
{
    class SetupComponent
    {
        /// <summary>
        /// One record parsed from pnputil /enum-drivers output; lookups use only PublishedName and
        /// OriginalName.
        /// </summary>
        struct EnumDriverItem
        {
            public string PublishedName;
            public string OriginalName;
            public string ProviderName;
            public string DriverVersion;
        }

        /// <summary>
        /// Stays null until the first uninstall lookup fills it and is never refreshed after that,
        /// so it does not reflect deletions made later by the same instance.
        /// </summary>
        List<EnumDriverItem> EnumDriverItems;

        void DebugMessageWriteLine(string message)
        {
            Console.WriteLine(message);
            Trace.WriteLine("[CM][SetupComponent] " + message);
        }

        public void InstallComponent(string installName, string installFolder)
        {
            // A missing folder, a failed search or a folder with no .inf files each log a message
            // and return without running pnputil.
            if (!Directory.Exists(installFolder))
            {
                DebugMessageWriteLine(installName + " Folder Not Found: " + installFolder);
                return;
            }

            DebugMessageWriteLine(installName + " Folder Found: " + installFolder);
            
            string[] infFiles = null;
            try {
                // The search covers all nested folders, so every .inf beneath installFolder is
                // installed in the order GetFiles returns them.
                infFiles = Directory.GetFiles(installFolder, "*.inf", SearchOption.AllDirectories);
            } catch (Exception) {
                DebugMessageWriteLine(installName + " Folder Not Exist: " + installFolder);
                return;
            }
            
            if (infFiles == null || infFiles.Length == 0)
            {
                DebugMessageWriteLine("No inf file found. Folder: " + installFolder);
                return;
            }

            foreach (var item in infFiles)
            {
                // Install the specified driver on matching hardware devices.
                string d_arguments = "/add-driver \"" + item + "\" /install"; 

                DebugMessageWriteLine("Arguments for pnputil.exe: " + d_arguments);
                StreamReader reader = GetOutputFromPnputil(d_arguments);

                DebugMessageWriteLine("Output: ");

                string line;
                // The next file's pnputil command starts only after this run's output has been
                // read to its end.
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                    DebugMessageWriteLine(line);
                }
                reader.Close();
            }
            DebugMessageWriteLine(installName + " installation is complete.");
        }

        public void UninstallComponent(string uninsName, string subFolder)
        {
            // find the folder of specific component.
            string uninstallFolder = AppDomain.CurrentDomain.BaseDirectory + subFolder;
            if (!Directory.Exists(uninstallFolder))
            {
                DebugMessageWriteLine(uninsName + " Folder Not Found: " + uninstallFolder);
                return;
            }

            DebugMessageWriteLine(uninsName + " Folder Found: " + uninstallFolder);
            
            string[] infFiles = null;
            try {
                infFiles = Directory.GetFiles(uninstallFolder, "*.inf", SearchOption.AllDirectories);
            } catch(Exception) {
                DebugMessageWriteLine(uninsName + " Folder Not Exist: " + uninstallFolder);
                return;
            }
            
            if (infFiles == null || infFiles.Length == 0)
            {
                DebugMessageWriteLine("No inf file found. Folder: " + uninstallFolder);
                return;
            }
            
            // find the `Published name` from `Original name`.
            foreach (var item in infFiles)
            {
                // Only the file name is compared, so C:\setup\Driver\x.inf becomes x.inf and is
                // matched against the original name from the enumeration.
                string orginalName = Path.GetFileName(item);

                string publishedName = GetPublishedNameByOriginalName(orginalName);
                // The first .inf without a published name stops the whole component: later files
                // are not deleted and the completion message is not logged.
                if (publishedName == "")
                {
                    DebugMessageWriteLine("Error: Unable to find Published name. Orginal Name: " + item);
                    return;
                }

                // Delete driver from the driver store.
                string d_arguments = "/delete-driver \"" + publishedName + "\" /uninstall";

                DebugMessageWriteLine("Arguments for pnputil.exe: " + d_arguments);
                StreamReader reader = GetOutputFromPnputil(d_arguments);

                DebugMessageWriteLine("Output: ");

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine(line);
                    DebugMessageWriteLine(line);
                }
                reader.Close();
            }

            DebugMessageWriteLine(uninsName + " uninstallation is complete.");
        }

        private StreamReader GetOutputFromPnputil(string arguments)
        {
            // pnputil runs from the system directory with no window and no shell, which lets its
            // standard output be redirected.
            Process run_process = new Process
            {
                StartInfo = {
                    CreateNoWindow = true,
                    WorkingDirectory = System.Environment.SystemDirectory,
                    FileName = "pnputil.exe",
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };

            run_process.Start();
            StreamReader reader = run_process.StandardOutput;
            // The reader is returned after Close(); callers read from it afterwards and close it.
            run_process.Close();
            return reader;
        }
        
        /// <summary>
        /// Reads the enumeration as fixed blocks. A line containing .inf starts a record and gives
        /// the published name. The next two lines give the original name and the provider. After
        /// that, two lines are skipped and the third is read as the version.
        /// </summary>
        private List<EnumDriverItem> GetZalrerelDrivers()
        {
            // One struct is reused for every record, so a field whose line has no colon keeps the
            // previous record's value. List.Add stores a copy, so later writes leave records
            // already added unchanged.
            EnumDriverItem item = new EnumDriverItem();
            List<EnumDriverItem> items = new List<EnumDriverItem>();
            StreamReader reader = GetOutputFromPnputil("/enum-drivers");
            string data;
            string[] line;

            while ((data = reader.ReadLine()) != null)
            {
                if (data != null && data.Contains(".inf"))
                {
                    // Only the text between the first and second colons is kept, with leading
                    // spaces trimmed; "Published Name:     oem12.inf" gives "oem12.inf".
                    line = data.Split(':');
                    if (line.Length > 1)
                    {
                        item.PublishedName = line[1].TrimStart();
                    }
                    data = reader.ReadLine();
                    line = data.Split(':');
                    if (line.Length > 1)
                    {
                        item.OriginalName = line[1].TrimStart();
                    }
                    data = reader.ReadLine();
                    line = data.Split(':');
                    if (line.Length > 1)
                    {
                        item.ProviderName = line[1].TrimStart();
                    }
                    data = reader.ReadLine();
                    data = reader.ReadLine();
                    data = reader.ReadLine();

                    // Perhaps the language of OS is not English. 
                    // Then an extra line with a value in braces may come before the driver version.
                    line = data.Split(':');
                    if (line.Length > 1 && line[1].Contains("{") && line[1].Contains("}"))
                    {
                        data = reader.ReadLine();
                        line = data.Split(':');
                    }
                    if (line.Length > 1)
                    {
                        item.DriverVersion = line[1].TrimStart();
                    }
                    // Only records whose provider contains this exact, case-sensitive text are
                    // kept, so packages from other providers can never be matched for deletion.
                    if (item.ProviderName.Contains("ZalreRel"))
                    {
                        items.Add(item);
                    }
                }
            }
            reader.Close();

            return items;
        }

        private string GetPublishedNameByOriginalName(string originalName)
        {
            if (EnumDriverItems == null)
            {
                EnumDriverItems = GetZalrerelDrivers();
            }

            // Returns the first match. An empty string means that no kept record has this original
            // name, and the caller treats that as an error.
            foreach (var driver in EnumDriverItems)
            {
                // The case of the original name may differ between OS languages.
                if (driver.OriginalName.ToUpper() == originalName.ToUpper())
                {
                    return driver.PublishedName;
                }
            }
            return "";
        }
    }
}
