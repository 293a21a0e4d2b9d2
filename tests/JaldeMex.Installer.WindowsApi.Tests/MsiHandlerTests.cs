/*
 * Installs, repairs and uninstalls a package through MsiHandler, each test in its own temporary
 * folder. The constructor writes there a package of key=value lines and one File entry. It also
 * points the JALDEMEX_MSI_STORE environment variable at a products folder inside it. Dispose
 * clears the variable and deletes the folder.
 */
using System;
using System.IO;
using JaldeMex.Installer.WindowsApi;
using JaldeMex.Installer.WindowsApi.WindowsApi.Msi;
using Xunit;

namespace JaldeMex.Installer.WindowsApi.Tests
{
    /// <summary>
    /// MsiHandler against the Windows Installer stand-in (stubs/msi), with its product store in a temporary folder
    /// </summary>
    public class MsiHandlerTests : IDisposable
    {
        /// <summary>
        /// Uppercase here but lowercase in the package; the first test expects the registered code
        /// back in this uppercase form.
        /// </summary>
        private const string ProductCode = "{6F1C2A34-1111-4A5B-9C0D-0123456789AB}";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "msi-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _package;
        private readonly string _installDir;
        private readonly MsiHandler _msiHandler = new MsiHandler();

        public MsiHandlerTests()
        {
            Directory.CreateDirectory(_folder);
            // Set for the whole process, so it holds for every handler call until Dispose clears
            // it.
            Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", Path.Combine(_folder, "products"));
            _package = Path.Combine(_folder, "Sample.msi");
            _installDir = Path.Combine(_folder, "Program Files", "Sample");
            // The File entry maps bin/tool.txt to its text, which the tests read back under the
            // install folder.
            File.WriteAllText(_package, "ProductCode=" + ProductCode.ToLowerInvariant() + "\n" +
                                        "UpgradeCode={AAAA0000-2222-4A5B-9C0D-0123456789AB}\n" +
                                        "ProductName=Sample\nProductVersion=2.1.3.77\n" +
                                        "PackageCode={BBBB0000-3333-4A5B-9C0D-0123456789AB}\n" +
                                        "File:bin/tool.txt=tool 2.1.3\n");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", null);
            Directory.Delete(_folder, true);
        }

        private MsiError Install()
        {
            // INSTALLDIR is quoted because the path contains a space ("Program Files").
            return _msiHandler.InstallMsi(_package, "INSTALLDIR=\"" + _installDir + "\"", null);
        }

        [Fact]
        public void InstallRegistersProductWithVersionAndWritesItsFiles()
        {
            Assert.Equal(MsiError.MsiErrorSuccess, Install());

            Assert.True(MsiHandler.GetInstalledVersion(ProductCode, out Version version));
            Assert.Equal(new Version(2, 1, 3, 0), version);
            Assert.True(MsiHandler.IsUpgradeCodeInstalled(new Guid("AAAA0000-2222-4A5B-9C0D-0123456789AB"), out string productCode));
            Assert.Equal(ProductCode, productCode);
            Assert.Equal("tool 2.1.3", File.ReadAllText(Path.Combine(_installDir, "bin", "tool.txt")).Trim());
        }

        [Fact]
        public void RepairRestoresDeletedFile()
        {
            Install();
            // The deleted file must come back through a repair of the installed product code.
            File.Delete(Path.Combine(_installDir, "bin", "tool.txt"));

            Assert.Equal(MsiError.MsiErrorSuccess, _msiHandler.RepairMsi(_package, ProductCode, null));

            Assert.True(File.Exists(Path.Combine(_installDir, "bin", "tool.txt")));
        }

        [Fact]
        public void UninstallRemovesProductAndFiles()
        {
            Install();

            Assert.Equal(MsiError.MsiErrorSuccess, _msiHandler.UnInstallMsi(ProductCode, InstallLevel.InstallLevelDefault,
                InstallState.InstallStateAbsent, null, null));

            // After uninstall the product is no longer reported, and its install folder is gone.
            Assert.False(_msiHandler.GetInstalledVersion(ProductCode));
            Assert.False(Directory.Exists(_installDir));
        }

        [Fact]
        public void MissingPackageFailsToOpen()
        {
            // A package path that doesn't exist yields the open-failed code rather than an
            // exception.
            Assert.Equal(MsiError.MsiErrorInstallPackageOpenFailed,
                _msiHandler.InstallMsi(Path.Combine(_folder, "Missing.msi"), "", null));
        }
    }
}
