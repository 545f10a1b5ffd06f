// Stand-in for Windows' pnputil.exe, the Plug and Play utility, so that CmApoDriverSetup runs off
// Windows. It keeps a driver store in a folder (PNPUTIL_STORE, else DriverStore beside this exe)
// and answers only the calls that SetupComponent makes: /add-driver, /enum-drivers and
// /delete-driver. There are no devices here, so /install and /uninstall touch none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PnpUtil
{
    class Program
    {
        static string Store;

        static int Main(string[] args)
        {
            Store = Environment.GetEnvironmentVariable("PNPUTIL_STORE");
            if (string.IsNullOrEmpty(Store))
            {
                Store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DriverStore");
            }
            Directory.CreateDirectory(Store);

            string command = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (command == "/add-driver" && args.Length > 1)
            {
                // Real pnputil also accepts wildcards and /subdirs in the inf path. This stub
                // reads one file and ignores any further options, such as /install.
                return AddDriver(args[1]);
            }
            if (command == "/enum-drivers")
            {
                return EnumDrivers();
            }
            if (command == "/delete-driver" && args.Length > 1)
            {
                return DeleteDriver(args[1]);
            }
            // Real pnputil prints a Microsoft PnP Utility banner before its output. This stub
            // prints no banner.
            Console.WriteLine("Error: Unknown command: " + string.Join(" ", args));
            return 1;
        }

        /// <summary>
        /// Each package lies in a folder named after its published name, oemN.inf, holding the
        /// inf under its original name; they are listed by N.
        /// </summary>
        static IEnumerable<string> PublishedNames()
        {
            return Directory.GetDirectories(Store, "oem*.inf")
                .Select(Path.GetFileName)
                .OrderBy(name => int.Parse(name.Substring(3, name.Length - 7)));
        }

        static string StoredInf(string publishedName)
        {
            return Directory.GetFiles(Path.Combine(Store, publishedName)).Single();
        }

        static int AddDriver(string infPath)
        {
            Console.WriteLine("Adding driver package: " + Path.GetFileName(infPath));
            byte[] content;
            try
            {
                content = File.ReadAllBytes(infPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Failed to read the driver package: " + e.Message);
                return 2;
            }

            // A package already stored with the same original name and content keeps its name.
            foreach (string stored in PublishedNames())
            {
                string storedInf = StoredInf(stored);
                if (Path.GetFileName(storedInf) == Path.GetFileName(infPath) && File.ReadAllBytes(storedInf).SequenceEqual(content))
                {
                    Console.WriteLine("Driver package is already in the store as: " + stored);
                    return 0;
                }
            }

            int number = 1;
            while (Directory.Exists(Path.Combine(Store, "oem" + number + ".inf")))
            {
                number++;
            }
            string publishedName = "oem" + number + ".inf";
            Directory.CreateDirectory(Path.Combine(Store, publishedName));
            File.WriteAllBytes(Path.Combine(Store, publishedName, Path.GetFileName(infPath)), content);
            Console.WriteLine("Driver package added as: " + publishedName);
            return 0;
        }

        static int EnumDrivers()
        {
            foreach (string publishedName in PublishedNames())
            {
                string storedInf = StoredInf(publishedName);
                Dictionary<string, string> version = ReadVersionSection(storedInf);
                Console.WriteLine("Published Name:     " + publishedName);
                Console.WriteLine("Original Name:      " + Path.GetFileName(storedInf));
                Console.WriteLine("Provider Name:      " + Value(version, "Provider"));
                Console.WriteLine("Class Name:         " + Value(version, "Class"));
                Console.WriteLine("Class GUID:         " + Value(version, "ClassGuid"));
                // Real pnputil also lists a Signer Name for each package. This stub prints only
                // these fields.
                Console.WriteLine("Driver Version:     " + string.Join(" ", Value(version, "DriverVer").Split(',').Select(part => part.Trim())));
                Console.WriteLine();
            }
            return 0;
        }

        static int DeleteDriver(string publishedName)
        {
            string folder = Path.Combine(Store, publishedName);
            if (!Directory.Exists(folder))
            {
                Console.WriteLine("Error: Driver package not found: " + publishedName);
                return 2;
            }
            // Real pnputil acts on options such as /uninstall and /force. This stub ignores
            // anything after the name and always deletes the folder.
            Directory.Delete(folder, true);
            Console.WriteLine("Driver package deleted: " + publishedName);
            return 0;
        }

        static string Value(Dictionary<string, string> section, string key)
        {
            string value;
            return section.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Reads the [Version] section of an inf, with each %token% resolved from [Strings].
        /// Section names and keys are matched without regard to case; quotes and ; comments are
        /// dropped.
        /// </summary>
        static Dictionary<string, string> ReadVersionSection(string infPath)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(infPath))
            {
                string line = Regex.Replace(rawLine, "^((?:[^\";]|\"[^\"]*\")*);.*$", "$1").Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = section;
                    }
                }
                else if (section != null && line.Contains("="))
                {
                    int equals = line.IndexOf('=');
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Replace("\"", "").Trim();
                }
            }

            Dictionary<string, string> strings;
            sections.TryGetValue("Strings", out strings);
            Dictionary<string, string> version;
            if (!sections.TryGetValue("Version", out version))
            {
                return new Dictionary<string, string>();
            }
            return version.ToDictionary(
                pair => pair.Key,
                pair => Regex.Replace(pair.Value, "%([^%]+)%", match => strings != null && strings.ContainsKey(match.Groups[1].Value) ? strings[match.Groups[1].Value] : match.Value),
                StringComparer.OrdinalIgnoreCase);
        }
    }
}
