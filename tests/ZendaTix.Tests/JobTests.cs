/*
 * Drives MainForm's install, repair and uninstall jobs end to end through TestHost. Each test
 * builds .tsep packages in a fresh host and may serve them from the local download server. It then
 * runs the form's background work on the test thread and checks the coloured list messages, the
 * files under host.TeklaData, the installed-tools JSON in the installer folder and the uninstall
 * registry entry. Helpers install either straight through the form's Installer (InstallLocally) or
 * through a full Install run against the server (InstallFromServer), so a later form in the same
 * host starts from existing install records. The last test calls Program.Main itself and waits for
 * the program it starts.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xunit;
using ZendaTix.InstallerData;

namespace ZendaTix.Tests
{
    /// <summary>The window's jobs as its background work runs them, against the stand-in server.</summary>
    public class JobTests
    {
        /// <summary>
        /// True while the uninstall entry under the installer's GUID exists; the key is disposed at
        /// once, and a using block simply skips Dispose when OpenSubKey gives null.
        /// </summary>
        private static bool Registered()
        {
            using (var key = Extensions.LocalRegistryKey.OpenSubKey(Constants.uninstallRegKeyPath + "\\" + Constants.InstallerGUID))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The installed-tools JSON the installer keeps in its folder; the uninstall tests expect
        /// it to read "[]" rather than be deleted.
        /// </summary>
        private static string Recorded()
        {
            return File.ReadAllText(Path.Combine(Constants.InstallerFolder, Constants.InstalledTools));
        }

        /// <summary>
        /// Installs packages built in host.Root straight through the form's Installer, with no
        /// server, so a later run starts with install records at version 1.0; each package holds
        /// one file, e.g. CS_Column_Tools_2022.0 lands at
        /// Extensions/CS_Column_Tools_2022.0/CS_Column_Tools_2022.0.dll.
        /// </summary>
        private static void InstallLocally(TestHost host, params string[] products)
        {
            using (var form = host.NewMainForm())
            {
                var installer = TestHost.InstallerOf(form);
                installer.ToolsToInstall.AddRange(products.Select(product => new ToolData(host.Package(host.Root, product, "1.0", $"Extensions/{product}/{product}.dll"))));
                Assert.True(installer.InstallTools(true));
            }
        }

        /// <summary>
        /// Serves one environment and two Beam tool versions, 1.0 and 1.1, so an install must
        /// choose 1.1 (beam11.dll); IgnoreTool.INI holds a comment line and then the ignored
        /// product name, which is an empty line when ignored is string.Empty.
        /// </summary>
        private static void ServeEnvironmentAndBeamTools(TestHost host, string ignored)
        {
            host.Package(host.ServerFolder("Environments/Poland"), "CS_Poland_Environment_2022.0", "1.0", "Environments/Poland/Profiles/poland.ini");
            host.Package(host.ServerFolder("Tools"), "CS_Beam_Tools_2022.0", "1.0", "Extensions/Beam/beam10.dll");
            host.Package(host.ServerFolder("Tools"), "CS_Beam_Tools_2022.0", "1.1", "Extensions/Beam/beam11.dll");
            File.WriteAllText(host.ServerFolder("Environments/Poland/IgnoreTool.INI"), "// not offered\r\n" + ignored + "\r\n");
        }

        /// <summary>
        /// A complete install through the server for the uninstall tests; the server is stopped
        /// when this returns, so the uninstall that follows runs with no server at all.
        /// </summary>
        private static void InstallFromServer(TestHost host)
        {
            using (host.StartServer())
            using (var form = host.NewMainForm())
            {
                ServeEnvironmentAndBeamTools(host, string.Empty);
                TestHost.Run(form, Constants.EAction.Install);
            }
        }

        [Fact]
        public void InstallTakesTheNewestPackagesButNotIgnoredOrUpToDateOnes()
        {
            using (var host = new TestHost())
            using (host.StartServer())
            {
                // The old tool is served but named in IgnoreTool.INI, so Install must never take
                // it.
                ServeEnvironmentAndBeamTools(host, "CS_Old_Tool_2022.0");
                host.Package(host.ServerFolder("Tools"), "CS_Old_Tool_2022.0", "1.0", "Extensions/Old/old.dll");
                host.Package(host.ServerFolder("Tools"), "CS_Column_Tools_2022.0", "1.0", "Extensions/Column/column.dll");
                // Column tools are installed beforehand at the same version the server offers, so
                // Install must leave them alone.
                InstallLocally(host, "CS_Column_Tools_2022.0");

                using (var form = host.NewMainForm())
                {
                    TestHost.Run(form, Constants.EAction.Install);

                    // Installed items appear by display name, with underscores as spaces and the
                    // version suffix in brackets; Column tools are missing because 1.0 is already
                    // present.
                    Assert.Equal(
                        new[] { "Black: Zainstalowane środowisko:", "Black: CS Poland Environment (2022.0)", "Black: Zainstalowane narzędzia:", "Black: CS Beam Tools (2022.0)", "Black: Instalacja została ukończona pomyślnie" },
                        TestHost.Messages(form));
                    Assert.Equal(0, form.ExitCode);
                    Assert.True(File.Exists(Path.Combine(host.TeklaData, "Environments", "Poland", "Profiles", "poland.ini")));
                    // beam11.dll rather than beam10.dll shows that the newer of the two served
                    // versions was chosen.
                    Assert.True(File.Exists(Path.Combine(host.TeklaData, "Extensions", "Beam", "beam11.dll")));
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Extensions", "Old")));
                    // The record keeps the environment, the newly installed tool and the locally
                    // installed Column tools; VersionConverter reads the versions, which the
                    // record stores as strings such as "1.1".
                    Assert.Equal(
                        new[] { "[CS Poland Environment (2022.0)] [1.0]", "[CS Beam Tools (2022.0)] [1.1]", "[CS Column Tools (2022.0)] [1.0]" },
                        JsonConvert.DeserializeObject<List<ToolData>>(Recorded(), new VersionConverter()).Select(tool => tool.ToString()));
                    // A finished install also leaves the uninstall registry entry that Registered
                    // looks for.
                    Assert.True(Registered());
                }
            }
        }

        [Fact]
        public void RepairUninstallsNewlyIgnoredToolsAndInstallsNewerOnes()
        {
            using (var host = new TestHost())
            using (host.StartServer())
            {
                // The old tool is ignored on the server but installed locally, so Repair must
                // remove it; Beam is installed at 1.0 while 1.1 is served.
                ServeEnvironmentAndBeamTools(host, "CS_Old_Tool_2022.0");
                InstallLocally(host, "CS_Beam_Tools_2022.0", "CS_Old_Tool_2022.0");

                using (var form = host.NewMainForm())
                {
                    TestHost.Run(form, Constants.EAction.Repair);

                    // Uninstalled items are listed by raw product name and installed ones by
                    // display name; the uninstall section sits between the environment and the
                    // tool installs.
                    Assert.Equal(
                        new[] { "Black: Zainstalowane środowisko:", "Black: CS Poland Environment (2022.0)", "Black: Odinstalowane narzędzia:", "Black: CS_Old_Tool_2022.0", "Black: Zainstalowane narzędzia:", "Black: CS Beam Tools (2022.0)", "Black: Instalacja została ukończona pomyślnie" },
                        TestHost.Messages(form));
                    // Both local installs lived under Extensions/{product}; the Beam folder
                    // disappears as well because 1.1 replaces 1.0 and lands under Extensions/Beam
                    // instead.
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Extensions", "CS_Old_Tool_2022.0")));
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Extensions", "CS_Beam_Tools_2022.0")));
                    Assert.True(File.Exists(Path.Combine(host.TeklaData, "Extensions", "Beam", "beam11.dll")));
                    // Afterwards the uninstall list holds only what is installed now: the
                    // environment at 1.0 and Beam at 1.1, with no old tool.
                    Assert.Equal(new[] { "[CS Poland Environment (2022.0)] [1.0]", "[CS Beam Tools (2022.0)] [1.1]" }, TestHost.InstallerOf(form).ToolsToUnInstall.Select(tool => tool.ToString()));
                }
            }
        }

        [Fact]
        public void UninstallRemovesEnvironmentsThenToolsAndTheEntry()
        {
            using (var host = new TestHost())
            {
                InstallFromServer(host);

                using (var form = host.NewMainForm())
                {
                    // No server is running here, so this uninstall works from local records alone.
                    TestHost.Run(form, Constants.EAction.Uninstall);

                    // The environment goes before the tools, and both are named by raw product
                    // name.
                    Assert.Equal(
                        new[] { "Black: Odinstalowane środowisko:", "Black: CS_Poland_Environment_2022.0", "Black: Odinstalowane narzędzia:", "Black: CS_Beam_Tools_2022.0", "Black: Dezinstalacja została ukończona pomyślnie" },
                        TestHost.Messages(form));
                    // Environments did not exist before the install, so its record lists it as a
                    // created folder and it is removed once empty; Extensions stays because it
                    // still holds Installed.
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Environments")));
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Extensions", "Beam")));
                    // Only the record folders are deleted, so Installed itself remains and
                    // GetDirectories does not throw.
                    Assert.Empty(Directory.GetDirectories(Path.Combine(host.TeklaData, "Extensions", "Installed")));
                    Assert.Equal("[]", Recorded());
                    Assert.False(Registered());
                }
            }
        }

        [Fact]
        public void UninstallWithoutALiveTeklaDeletesWhatTheRecordsList()
        {
            using (var host = new TestHost())
            {
                InstallFromServer(host);

                // Tekla is now known only from the cached InstalledTSInfo.json.
                Directory.Delete(Path.Combine(host.TeklaData, "bin"));
                // With bin gone, the 2022.0 folder no longer counts as an installation under
                // TS_INSTALL_ROOT; the non-recursive delete above succeeds because no package part
                // is written into bin.
                using (var form = host.NewMainForm())
                {
                    TestHost.Run(form, Constants.EAction.Uninstall);

                    // The same files, record folders and JSON outcome as in the live uninstall are
                    // expected.
                    Assert.Equal("Black: Dezinstalacja została ukończona pomyślnie", TestHost.Messages(form).Last());
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Environments")));
                    Assert.False(Directory.Exists(Path.Combine(host.TeklaData, "Extensions", "Beam")));
                    Assert.Empty(Directory.GetDirectories(Path.Combine(host.TeklaData, "Extensions", "Installed")));
                    Assert.Equal("[]", Recorded());
                }
            }
        }

        [Fact]
        public void UnreachableServerMissingPackageAndRunningTeklaAreReported()
        {
            using (var host = new TestHost())
            using (var form = host.NewMainForm())
            {
                var installer = TestHost.InstallerOf(form);
                // No server was started, so the online step fails.
                TestHost.Run(form, Constants.EAction.Install);

                // Assert.Same needs the very instance ErrorCode.Online, not an equal value.
                Assert.Same(ErrorCode.Online, installer.ErrorCode);
                Assert.Equal("Red: Utracono połączenie z internetem lub serwerem Rentalin", TestHost.Messages(form).First());
                Assert.Equal("Red: Instalacja została ukończona z błędami", TestHost.Messages(form).Last());
                // The exit code stays 0 even though the run ended with errors.
                Assert.Equal(0, form.ExitCode);

                Assert.False(installer.TeklaIsRunning());
                string tekla = Path.Combine(host.TeklaData, "bin", Constants.ProcessNameTS);
                // A copy of /bin/sleep named Constants.ProcessNameTS in the bin folder becomes the
                // process TeklaIsRunning looks for; the 30-second argument keeps it alive and the
                // 200 ms pause lets it start before the check.
                File.Copy("/bin/sleep", tekla);
                using (Process running = Process.Start(tekla, "30"))
                {
                    Thread.Sleep(200);
                    Assert.True(installer.TeklaIsRunning());
                    running.Kill();
                }
            }

            // The server lists a package that it can't send.
            using (var host = new TestHost())
            using (host.StartServer())
            using (var form = host.NewMainForm())
            {
                Directory.CreateDirectory(host.ServerFolder("Tools"));
                // A dangling symbolic link appears in the Tools listing but cannot be read, so
                // downloading a listed package fails; this needs ln and a Unix file system.
                Process.Start("ln", $"-s missing \"{host.ServerFolder("Tools/CS_Beam_Tools_2022.0_1.0.tsep")}\"").WaitForExit();
                TestHost.Run(form, Constants.EAction.Install);

                // A failed download of a listed package also counts as an online error.
                Assert.Same(ErrorCode.Online, TestHost.InstallerOf(form).ErrorCode);
                Assert.Equal("Red: Instalacja została ukończona z błędami", TestHost.Messages(form).Last());
            }
        }

        [Fact]
        public void UpdateInstallerStartsTheDownloadedInstallerWithTheAction()
        {
            using (var host = new TestHost())
            using (host.StartServer())
            {
                // The executable is written into the server folder under the name the installer
                // download fetches.
                var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = host.ServerFolder("Rentalin_TS2022_Poland.exe") };
                // The compiled program writes its arguments to started.txt in its working
                // directory, which is host.Root because it inherits the test's current directory.
                new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "class Installer { static void Main(string[] args) { System.IO.File.WriteAllText(\"started.txt\", string.Join(\" \", args)); } }");

                // Main picks the Uninstall flag, downloads the new installer and starts it with
                // just that flag, then returns 0 without opening a window.
                Assert.Equal(0, Program.Main(new[] { Constants.ApplicationManagerUninstall, Constants.ApplicationUpdateInstaller }));

                string started = Path.Combine(host.Root, "started.txt");
                // The started program runs on its own, so this polls up to 100 × 100 ms = 10 s for
                // its file.
                for (int i = 0; i < 100 && !File.Exists(started); i++)
                {
                    Thread.Sleep(100);
                }

                // -updateInstaller is not passed on, so the file holds only the uninstall flag.
                Assert.Equal(Constants.ApplicationManagerUninstall, File.ReadAllText(started));
            }
        }
    }
}
