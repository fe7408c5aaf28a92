using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using Microsoft.Win32;

namespace Weldefen.Coolendar2InstallerApi.Configuration
{
    /// <summary>
    /// An installed Coolendar 2 as its MSI package registered it, and the per-user settings the
    /// wizards write and remove: the run-at-startup entry, the desktop shortcut, the config folder.
    /// </summary>
    public class Coolendar2Info
    {
        private const string ProductName = "Coolendar 2";
        private const string ExeFileName = "Coolendar2.exe";
        private const string UninstallRegistryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string RunRegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunRegistryValueName = "Coolendar2";

        private Coolendar2Info(Version version, string installationPath)
        {
            this.Version = version;
            this.InstallationPath = installationPath;
        }

        public Version Version { get; private set; }

        /// <summary>
        /// Null when the package did not record its folder.
        /// </summary>
        public string InstallationPath { get; private set; }

        /// <summary>
        /// The per-user folder where Coolendar2.exe keeps its configs.
        /// </summary>
        public static string UserConfigFolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Weldefen", "Coolendar2"); }
        }

        private static string DesktopShortcutFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ProductName + ".lnk"); }
        }

        public static string GetExeFilePath(string installationPath)
        {
            return Path.Combine(installationPath, ExeFileName);
        }

        /// <summary>
        /// Finds the package among the machine's uninstall entries (in the registry view of the
        /// OS bitness, as the installer picks the package); returns null when none is installed.
        /// </summary>
        public static Coolendar2Info Load()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            using (var uninstallKey = baseKey.OpenSubKey(UninstallRegistryKeyPath))
            {
                if (uninstallKey == null)
                    return null;

                foreach (string productCode in uninstallKey.GetSubKeyNames())
                {
                    using (var productKey = uninstallKey.OpenSubKey(productCode))
                    {
                        if (productKey == null || productKey.GetValue("DisplayName") as string != ProductName)
                            continue;

                        string installLocation = productKey.GetValue("InstallLocation") as string;
                        return new Coolendar2Info(
                            Version.Parse((string)productKey.GetValue("DisplayVersion")),
                            string.IsNullOrEmpty(installLocation) ? null : installLocation);
                    }
                }
            }
            return null;
        }

        public static void WriteRunAtStartupRegistry(string exeFilePath)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunRegistryKeyPath))
                key.SetValue(RunRegistryValueName, "\"" + exeFilePath + "\"");
        }

        public static void DeleteRunAtStartupRegistry()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunRegistryKeyPath, true))
            {
                if (key != null)
                    key.DeleteValue(RunRegistryValueName, false);
            }
        }

        /// <summary>
        /// Creates (or replaces) the desktop shortcut through the Windows Script Host shell.
        /// </summary>
        public static void CreateShortcutOnDesktop(string exeFilePath)
        {
            Type shellType = Type.GetTypeFromProgID("WScript.Shell", true);
            object shell = Activator.CreateInstance(shellType);
            try
            {
                var shortcut = (IWshShortcut)shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { DesktopShortcutFilePath });
                shortcut.TargetPath = exeFilePath;
                shortcut.Description = ProductName;
                shortcut.Save();
                Marshal.FinalReleaseComObject(shortcut);
            }
            finally
            {
                Marshal.FinalReleaseComObject(shell);
            }
        }

        public static void DeleteShortcutOnDesktop()
        {
            if (File.Exists(DesktopShortcutFilePath))
                File.Delete(DesktopShortcutFilePath);
        }
    }
}
