/*
 * Tests the Installer's package handling directly, without the server. A tool is installed,
 * replaced by a newer version and uninstalled while its JSON record and uninstall list are
 * checked. A package without a manifest must fail with a red message and a log line, and
 * ToolData.GetPackage is checked with and without a product. Each test builds its .tsep files in
 * host.Root of a fresh TestHost.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZendaTix.InstallerData;

namespace ZendaTix.Tests
{
    public class PackageTests
    {
        [Fact]
        public void ToolIsRecordedReplacedByANewerVersionAndUninstalled()
        {
            using (var host = new TestHost())
            using (var form = host.NewMainForm())
            {
                var installer = TestHost.InstallerOf(form);
                // The two versions put their files in different places, so anything left over from
                // 1.0 shows after the upgrade.
                string oldFile = Path.Combine(host.TeklaData, "Tools", "Beam", "beam.dll");
                string newFile = Path.Combine(host.TeklaData, "Tools", "beam2.dll");
                installer.ToolsToInstall.Add(new ToolData(host.Package(host.Root, "CS_Beam_Tools_2022.0", "1.0", "Tools/Beam/beam.dll")));
                Assert.True(installer.InstallTools(true));
                Assert.True(File.Exists(oldFile));
                // After the call with true, no .tsep file is left in host.Root.
                Assert.False(File.Exists(Path.Combine(host.Root, "CS_Beam_Tools_2022.0_1.0.tsep")));
                Assert.Equal("[CS Beam Tools (2022.0)] [1.0]", installer.InstalledTools.Single().ToString());
                Assert.Equal("[CS Beam Tools (2022.0)] [1.0]", installer.ToolsToUnInstall.Single().ToString());
                // The JSON record names each tool by its raw product name under ProductName.
                Assert.Contains("\"ProductName\": \"CS_Beam_Tools_2022.0\"", File.ReadAllText(Path.Combine(Constants.InstallerFolder, Constants.InstalledTools)));

                installer.ToolsToInstall.Add(new ToolData(host.Package(host.Root, "CS_Beam_Tools_2022.0", "1.1", "Tools/beam2.dll")));
                // Installing 1.1 while 1.0 is recorded removes 1.0: its created folder Tools/Beam
                // disappears and the uninstall list again holds a single entry.
                Assert.True(installer.InstallTools());
                Assert.False(Directory.Exists(Path.GetDirectoryName(oldFile)));
                Assert.True(File.Exists(newFile));
                Assert.Equal("[CS Beam Tools (2022.0)] [1.1]", installer.ToolsToUnInstall.Single().ToString());

                // Uninstalling deletes beam2.dll and the record folder but keeps
                // Extensions/Installed itself, so GetDirectories below does not throw, and it
                // rewrites the JSON as an empty array.
                Assert.True(installer.UnInstallTools());
                Assert.False(File.Exists(newFile));
                Assert.Empty(Directory.GetDirectories(Path.Combine(host.TeklaData, "Extensions", "Installed")));
                Assert.Empty(installer.ToolsToUnInstall);
                Assert.Equal("[]", File.ReadAllText(Path.Combine(Constants.InstallerFolder, Constants.InstalledTools)));
            }
        }

        [Fact]
        public void PackageWithoutProductFailsToInstallAndIsNamedInRed()
        {
            using (var host = new TestHost())
            using (var form = host.NewMainForm())
            {
                var installer = TestHost.InstallerOf(form);
                // With a null product the file is CS_Broken_1.0.tsep and has no manifest, so it is
                // not valid for installing.
                installer.ToolsToInstall.Add(new ToolData(host.Package(host.Root, null, "1.0", "Tools/broken.dll")));

                Assert.False(installer.InstallTools());
                Assert.Same(ErrorCode.ToolInstall, installer.ErrorCode);
                // With no manifest, the failure names the tool from its file name, with
                // underscores turned into spaces and the version dropped.
                Assert.Contains("Red: Instalacja narzędzia nie powiodła się: CS Broken", TestHost.Messages(form));
                Assert.Empty(installer.ToolsToUnInstall);
                // Besides the localized window message, the failure is written in English to the
                // log file in the installer folder.
                Assert.Contains("TSEP manager wasn't able to install package", host.Log);
            }
        }

        [Fact]
        public void GetPackageReadsTheProductOrNullWithoutOne()
        {
            using (var host = new TestHost())
            {
                // These packages hold only the manifest; GetPackage gives its product, or null
                // when there is no manifest.
                Assert.Equal("CS_Beam_Tools_2022.0", ToolData.GetPackage(host.Package(host.Root, "CS_Beam_Tools_2022.0", "1.0")).Name);
                Assert.Null(ToolData.GetPackage(host.Package(host.Root, null, "1.0")));
            }
        }
    }
}
