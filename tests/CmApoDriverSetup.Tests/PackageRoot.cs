using System;
using System.IO;

namespace CmApoDriverSetup.Tests
{
    /// <summary>
    /// A temporary folder holding a copy of CmApoDriverSetup.exe, where a test lays out its
    /// packages, and a temporary driver store for the pnputil.exe stand-in.
    /// </summary>
    public abstract class PackageRoot : IDisposable
    {
        protected readonly string Root = NewFolder();
        protected readonly string Store = NewFolder();

        protected PackageRoot()
        {
            File.Copy(Path.Combine(ProgramTests.OutputFolder, "CmApoDriverSetup.exe"), Path.Combine(Root, "CmApoDriverSetup.exe"));
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
            Directory.Delete(Store, true);
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected string Setup(string command)
        {
            return ProgramTests.Run(Path.Combine(Root, "CmApoDriverSetup.exe"), command, Store);
        }

        protected string Pnputil(string arguments)
        {
            return ProgramTests.Run(Path.Combine(ProgramTests.OutputFolder, "pnputil.exe"), arguments, Store);
        }

        /// <summary>
        /// Writes an inf whose provider is given through [Strings], as packages do, and returns
        /// its path.
        /// </summary>
        protected string WriteInf(string folder, string name, string provider, string version)
        {
            string path = Path.Combine(Root, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "[Version]\r\nClass=MEDIA\r\nClassGuid={4d36e96c-e325-11ce-bfc1-08002be10318}\r\n"
                + "Provider=%Mfg%\r\nDriverVer=01/02/2024," + version + "\r\n\r\n[Strings]\r\nMfg=\"" + provider + "\"\r\n");
            return path;
        }

        protected void WriteFlatLayout()
        {
            WriteInf("Driver", "drv.inf", "ZalreRel", "1.0.0.1");
            WriteInf(Path.Combine("Apo", "01_EXTENSION"), "ext.inf", "ZalreRel", "1.0.0.2");
            WriteInf(Path.Combine("Apo", "02_APO"), "apo.inf", "ZalreRel", "1.0.0.3");
        }
    }
}
