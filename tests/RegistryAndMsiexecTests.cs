/*
 * Drives WebrootInstaller and RegistryHelper against a throwaway registry store and a stub
 * msiexec, both set up in the static constructor before the first test instance exists. Each test
 * gets a new KeptLogger and installer from the constructor, so logged messages never carry over
 * between tests. Setup folders are temporary directories holding a text wsasme.msi with
 * ProductCode and ProductName lines, and each folder gets a fresh braced GUID as its product code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ELLEDEX.Monitor.Addons.Webroot;
using ELLEDEX.Monitor.Addons.Webroot.Logging;
using ELLEDEX.Monitor.Addons.Webroot.Utils;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Every test that touches the registry or PATH: Mono reads MONO_REGISTRY_PATH once a process,
    /// so they share one temporary store, with stubs/msiexec first on PATH.
    /// </summary>
    public class RegistryAndMsiexecTests
    {
        /// <summary>
        /// Keeps every logged message so a test can check what the installer wrote; exceptions are
        /// kept as their Message only.
        /// </summary>
        private class KeptLogger : ILoggingFacade
        {
            public readonly List<String> Messages = new List<String>();

            public void Log(String message)
            {
                Messages.Add(message);
            }

            public void Log(Exception ex)
            {
                Messages.Add(ex.Message);
            }
        }

        private const String UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Reads the installer's private static AgentMsiProductName by reflection, with null as the
        /// target because the field is static, so the package file names exactly that product.
        /// </summary>
        private static readonly String ProductName = (String)typeof(WebrootInstaller)
            .GetField("AgentMsiProductName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private readonly KeptLogger logger = new KeptLogger();

        private readonly WebrootInstaller installer;

        static RegistryAndMsiexecTests()
        {
            // Must be set before any registry access in the process; the static constructor runs
            // before the first instance, and so before any test.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewTempFolder());

            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "msiexec")))
                folder = folder.Parent;
            // Prepending puts the stub ahead of every other PATH entry, so it is the msiexec that
            // gets found.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(folder.FullName, "stubs", "msiexec")
                + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public RegistryAndMsiexecTests()
        {
            installer = new Addon(logger).Installer;
        }

        private static String NewTempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// A setup folder holding the package that Install expects, for a new product code.
        /// </summary>
        private static String NewSetupFolder(out String productCode)
        {
            String setupDirectory = NewTempFolder();
            // The B format gives a braced GUID, the form used here for uninstall key names.
            productCode = Guid.NewGuid().ToString("B");
            File.WriteAllText(Path.Combine(setupDirectory, "wsasme.msi"),
                "ProductCode=" + productCode + "\nProductName=" + ProductName + "\n");
            return setupDirectory;
        }

        [Fact]
        public void GetProductCodeFindsTheExactDisplayNameOnly()
        {
            String exact = Guid.NewGuid().ToString("B");

            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var uninstall = baseKey.CreateSubKey(UninstallKey))
            {
                // Two decoys: a DisplayName that only starts with the searched name, and the exact
                // name stored under Publisher instead of DisplayName; only the third key should
                // match.
                uninstall.CreateSubKey(Guid.NewGuid().ToString("B")).SetValue("DisplayName", "Lookup Agent Plus");
                uninstall.CreateSubKey(Guid.NewGuid().ToString("B")).SetValue("Publisher", "Lookup Agent");
                uninstall.CreateSubKey(exact).SetValue("DisplayName", "Lookup Agent");
            }

            Assert.Equal(exact, RegistryHelper.GetProductCode("Lookup Agent"));
            // A prefix of a DisplayName is no match, and null or empty names give null rather than
            // throwing.
            Assert.Null(RegistryHelper.GetProductCode("Lookup"));
            Assert.Null(RegistryHelper.GetProductCode(null));
            Assert.Null(RegistryHelper.GetProductCode(""));
        }

        [Fact]
        public void InstallPassesTheKeyToMsiexecAndReturnsTheProductCode()
        {
            String productCode;
            String setupDirectory = NewSetupFolder(out productCode);
            String logFileName = Path.Combine(setupDirectory, "install.log");

            try
            {
                var response = installer.Install(setupDirectory, "KEY-1234", logFileName);

                Assert.False(response.IsError, response.ErrorMessage);
                Assert.Equal(0, response.ExitCode);
                Assert.Equal(productCode, response.MSIProductCode, ignoreCase: true);
                // The log file must hold exactly these two lines, with the key code passed as
                // GUILIC.
                Assert.Equal(new[] { "GUILIC=KEY-1234", "CMDLINE=SME,quiet" }, File.ReadAllLines(logFileName));
                // The key code reaches msiexec but must appear in no logged message.
                Assert.DoesNotContain(logger.Messages, message => message.Contains("KEY-1234"));
            }
            finally
            {
                // Uninstalling in finally keeps this product out of the shared store for later
                // tests, such as the one expecting GetMSIProductCode to return null.
                installer.Uninstall(productCode);
            }
        }

        [Fact]
        public void InstallRejectsBadArgumentsBeforeMsiexecStarts()
        {
            String productCode;
            String setupDirectory = NewSetupFolder(out productCode);

            // Assert.Throws matches the exact type, so each case pins one: a blank folder or blank
            // key gives ArgumentNullException, a missing folder ArgumentException, and a folder
            // without the package a plain Exception.
            Assert.Throws<ArgumentNullException>(() => installer.Install(" ", "KEY"));
            Assert.Throws<ArgumentException>(() => installer.Install(Path.Combine(setupDirectory, "none"), "KEY"));
            Assert.Throws<ArgumentNullException>(() => installer.Install(setupDirectory, " "));
            Assert.Throws<Exception>(() => installer.Install(NewTempFolder(), "KEY"));
        }

        [Fact]
        public void UninstallRemovesTheProduct()
        {
            String productCode;
            installer.Install(NewSetupFolder(out productCode), "KEY");

            Assert.Equal(0, installer.Uninstall(productCode));
            Assert.Null(installer.GetMSIProductCode());
            // A product code that is not installed yields an exit code between 1 and 255.
            Assert.InRange(installer.Uninstall(Guid.NewGuid().ToString("B")), 1, 255);
            Assert.Throws<Exception>(() => installer.Uninstall(" "));
        }

        [Fact]
        public void WithoutMsiexecInstallIsAnErrorAndUninstallGivesMinusOne()
        {
            String path = Environment.GetEnvironmentVariable("PATH");
            String productCode;
            String setupDirectory = NewSetupFolder(out productCode);

            // PATH points at an empty folder so no msiexec can start; PATH is process-wide, so
            // finally restores it for the other tests.
            Environment.SetEnvironmentVariable("PATH", NewTempFolder());
            try
            {
                var response = installer.Install(setupDirectory, "KEY");

                // Without msiexec, Install reports the failure in its response instead of
                // throwing, while Uninstall returns -1.
                Assert.True(response.IsError);
                Assert.False(String.IsNullOrEmpty(response.ErrorMessage));
                Assert.Equal(-1, installer.Uninstall(productCode));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
