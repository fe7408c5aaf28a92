using System;
using System.Diagnostics;
using System.IO;

namespace Weldefen.Coolendar2InstallerApi.SourceLibrary
{
    /// <summary>
    /// Runs the outside programs the wizards need: the MSI package, msiexec and ngen.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Starts the file through the shell, so an .msi runs under msiexec, and waits for it;
        /// returns its exit code. The verb "runas" starts it elevated, after the user's consent.
        /// </summary>
        public static int RunProcess(string fileName, string arguments, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal, string verb = null)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = true, WindowStyle = windowStyle, Verb = verb };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Precompiles the assembly with the ngen of the OS bitness, as the MSI package chosen.
        /// ngen install needs administrator rights, which the installer itself does not ask for,
        /// so ngen alone starts elevated.
        /// </summary>
        public static int RunNGen(string assemblyFilePath)
        {
            string frameworkFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "Microsoft.NET",
                Environment.Is64BitOperatingSystem ? "Framework64" : "Framework",
                "v4.0.30319");
            return RunProcess(Path.Combine(frameworkFolderPath, "ngen.exe"), string.Format("install \"{0}\"", assemblyFilePath), ProcessWindowStyle.Hidden, "runas");
        }

        /// <summary>
        /// Removes the installed package of the product code through msiexec, showing only its
        /// progress.
        /// </summary>
        public static int UninstallMsi(string productCode)
        {
            return RunProcess(Path.Combine(Environment.SystemDirectory, "msiexec.exe"), string.Format("/x {0} /passive", productCode));
        }
    }
}
