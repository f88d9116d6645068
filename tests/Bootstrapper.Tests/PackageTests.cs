using System;
using System.Diagnostics;
using System.IO;
using torneTec.MSI;
using Xunit;

namespace torneTec.MSI.Tests
{
    /// <summary>
    /// Tests of <see cref="MSIPackage"/> and <see cref="MSIProductInfo"/> on packages made with msibuild.
    /// They share one class, so they don't run in parallel: the log setting is process-wide.
    /// </summary>
    public class PackageTests
    {
        #region Fields

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own temporary folder,
        /// and the package files of different tests never collide.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("msitest").FullName;
        /// <summary>
        /// Each test also gets its own product code, so a product another test left installed is
        /// never taken for this one. Braced and upper-case, it matches the code the package
        /// reports.
        /// </summary>
        private readonly string productCode = Guid.NewGuid().ToString("B").ToUpperInvariant();

        #endregion

        #region Tests

        /// <summary>
        /// A package's properties are read from its Property table, long values too.
        /// </summary>
        [Fact]
        public void ReadsPackageProperties()
        {
            // At 600 characters, this checks that a long property value comes back whole.
            string manufacturer = new string('m', 600);
            MSIPackage package = this.MakePackage("1.2.3.4", manufacturer);

            Assert.Equal(this.productCode, package.ProductCode);
            Assert.Equal("1.2.3.4", package.ProductVersion);
            Assert.Equal(manufacturer, package.Manufacturer);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { package.Version.Major, package.Version.Minor, package.Version.Maintenance, package.Version.Build });

            // This path is the text table that ImportTable left behind, not a package. All three
            // properties then read as empty strings instead of throwing.
            MSIPackage none = new MSIPackage(System.IO.Path.Combine(this.folder, "Property.idt"));
            Assert.Equal(string.Empty, none.ProductCode + none.ProductVersion + none.Manufacturer);
        }

        /// <summary>
        /// An installed package is known to Windows Installer and equal to the installed version.
        /// </summary>
        [Fact]
        public void InstallsPackage()
        {
            MSIPackage package = this.MakePackage("3.1.0.0", "torneTec");
            string log = System.IO.Path.Combine(this.folder, "install.log");

            package.Install(log);
            try
            {
                MSIProductInfo info = new MSIProductInfo(this.productCode);
                Assert.Equal("3.1.0.0", info.VersionString);
                Assert.Equal("torneTec", info.Publisher);
                Assert.Equal("Test Product", info.InstalledProductName);
                Assert.Equal("1", info.VersionMinor);
                // The installed product records the package it was installed from, at the same
                // path.
                Assert.Equal(package.Path, info.LocalPackage);
                // The install date is the local date, in yyyyMMdd form.
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), info.InstallDate);
                Assert.Equal(VersionCompareResult.Equal, package.CompareToInstalledVersion());
                Assert.Contains("Test Product 3.1.0.0 " + this.productCode + " -- Installation completed with status 0", File.ReadAllText(log));
            }
            finally
            {
                package.Uninstall(log);
            }
        }

        /// <summary>
        /// Install() and Uninstall() log into torneTecInstaller.log in LogFilePath.
        /// </summary>
        [Fact]
        public void LogsIntoLogFilePath()
        {
            MSIPackage package = this.MakePackage("1.0.0.0", "torneTec");
            // Without a log argument, Install and Uninstall both append to this one file.
            string log = System.IO.Path.Combine(package.LogFilePath, "torneTecInstaller.log");

            package.Install();
            Assert.Contains("Installation completed with status 0", File.ReadAllText(log));
            package.Uninstall();
            Assert.Contains("Removal completed with status 0", File.ReadAllText(log));
            // The log folder is named after the product code without its braces.
            Assert.EndsWith(this.productCode.Trim('{', '}'), package.LogFilePath);
        }

        /// <summary>
        /// A newer package of the installed product compares Greater, an older one Less.
        /// </summary>
        [Fact]
        public void ComparesWithInstalledVersion()
        {
            MSIPackage installed = this.MakePackage("2.0.0.0", "torneTec");
            installed.Install(System.IO.Path.Combine(this.folder, "install.log"));
            try
            {
                // Each of these packages carries the installed product's code under a different
                // version. Each one is written to its own file, because files are named by
                // version.
                Assert.Equal(VersionCompareResult.Greater, this.MakePackage("2.1.0.0", "torneTec").CompareToInstalledVersion());
                Assert.Equal(VersionCompareResult.Less, this.MakePackage("1.9.0.0", "torneTec").CompareToInstalledVersion());
            }
            finally
            {
                installed.Uninstall(System.IO.Path.Combine(this.folder, "uninstall.log"));
            }
        }

        /// <summary>
        /// An uninstalled product is unknown; uninstalling it again fails with a message naming the log.
        /// </summary>
        [Fact]
        public void UninstallsPackage()
        {
            MSIPackage package = this.MakePackage("1.0.0.0", "torneTec");
            string log = System.IO.Path.Combine(this.folder, "uninstall.log");

            package.Install(log);
            package.Uninstall(log);
            // Once the product is uninstalled, its info reads as empty rather than failing.
            Assert.Equal(string.Empty, package.ProductInfo.VersionString);
            Assert.Equal(VersionCompareResult.None, package.CompareToInstalledVersion());

            // A second removal reports the product as unknown, and the message names the log to
            // look in.
            MSIException e = Assert.Throws<MSIException>(() => package.Uninstall(log));
            Assert.Equal((uint)MSIException.ErrorUnknownProduct, e.ErrorCode);
            Assert.Contains(MSIException.TranslateCode(e.ErrorCode), e.Message);
            Assert.Contains(log, e.Message);
        }

        /// <summary>
        /// An installed product can be repaired, also one that needs a reboot; a package that isn't there can't be installed.
        /// </summary>
        [Fact]
        public void RepairsPackage()
        {
            MSIPackage package = this.MakePackage("1.0.0.0", "torneTec");
            string log = System.IO.Path.Combine(this.folder, "repair.log");

            package.Install(log);
            package.Repair(log);
            Assert.Contains("Repair completed with status 0", File.ReadAllText(log));
            package.Uninstall(log);

            // A package that schedules a reboot succeeds with ERROR_SUCCESS_REBOOT_REQUIRED under REBOOT=ReallySuppress.
            this.ImportTable(package.Path, "InstallExecuteSequence", "Action\tCondition\tSequence\ns72\tS255\tI2\nInstallExecuteSequence\tAction\nScheduleReboot\t\t6600\n");
            package.Install(log);
            package.Repair(log);
            Assert.Contains("Repair completed with status 3010", File.ReadAllText(log));
            package.Uninstall(log);
            Assert.Equal(string.Empty, package.ProductInfo.VersionString);

            // No file is ever written at this path.
            MSIPackage missing = new MSIPackage(System.IO.Path.Combine(this.folder, "missing.msi"));
            Assert.Equal((uint)MSIException.ErrorInstallPackageOpenFailed, Assert.Throws<MSIException>(() => missing.Install(log)).ErrorCode);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Makes a package of this test's product with msibuild, from a Property table.
        /// </summary>
        private MSIPackage MakePackage(string version, string manufacturer)
        {
            string path = System.IO.Path.Combine(this.folder, version + ".msi");

            // The header rows are the column names, the types and the key. l0 is a localizable
            // string of unlimited length, which the 600-character manufacturer needs.
            this.ImportTable(path, "Property", "Property\tValue\ns72\tl0\nProperty\tProperty\nProductCode\t" + this.productCode +
                "\nProductVersion\t" + version + "\nProductName\tTest Product\nManufacturer\t" + manufacturer + "\n");
            return new MSIPackage(path);
        }

        /// <summary>
        /// Imports a table, written as an .idt file, into the package at path; msibuild makes the package if it isn't there.
        /// </summary>
        private void ImportTable(string path, string name, string idt)
        {
            string table = System.IO.Path.Combine(this.folder, name + ".idt");

            File.WriteAllText(table, idt);
            // Waiting for the exit means the package is complete before the caller opens it.
            using (Process msibuild = Process.Start("msibuild", new[] { path, "-i", table }))
            {
                msibuild.WaitForExit();
            }
        }

        #endregion
    }
}
