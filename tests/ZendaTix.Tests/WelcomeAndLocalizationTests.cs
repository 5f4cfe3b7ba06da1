/*
 * Tests that the main form's welcome page shows the buttons and message that fit whether Tekla is
 * present and whether tools are recorded as installed, and that CSLocalization swaps albl_ keys on
 * a form for Polish text. VisibleTexts opens a form, reads the texts the user would see, and
 * closes it again.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ZendaTix.Tests
{
    public class WelcomeAndLocalizationTests
    {
        /// <summary>
        /// Returns the texts of visible buttons and of visible children of pFirstBottom, sorted so
        /// the assertions do not depend on control order.
        /// </summary>
        private static string[] VisibleTexts(Form form)
        {
            // The form must be shown first, because a control's Visible reports false while its
            // form has never been shown.
            form.Show();
            string[] texts = form.FindControlByType<Control>(true).Where(control => control.Visible && (control is Button || control.Parent.Name == "pFirstBottom"))
                                 .Select(control => control.Text).OrderBy(text => text).ToArray();
            form.Close();
            return texts;
        }

        [Fact]
        public void WelcomePageOffersTheButtonsThatTheInstallationAndTheRecordsAllow()
        {
            using (var host = new TestHost(tekla: false))
            using (var form = host.NewMainForm())
            {
                // Without Tekla only the not-installed message and Zamknij appear; Instaluj is not
                // offered.
                Assert.Equal(new[] { "Program Tekla Structures 2022 nie jest zainstalowany", "Zamknij" }, VisibleTexts(form));
            }

            using (var host = new TestHost())
            {
                using (var form = host.NewMainForm())
                {
                    Assert.Equal(new[] { "Instaluj", "Zamknij" }, VisibleTexts(form));
                    // Installs one packaged tool through the form's installer, so the next form
                    // finds an installation record.
                    var installer = TestHost.InstallerOf(form);
                    installer.ToolsToInstall.Add(new InstallerData.ToolData(host.Package(host.Root, "CS_Beam_Tools_2022.0", "1.0", "Tools/beam.dll")));
                    Assert.True(installer.InstallTools());
                }

                using (var form = host.NewMainForm())
                {
                    // With tools recorded, the page reports the installation and offers Napraw and
                    // Odinstaluj instead of Instaluj.
                    Assert.Equal(new[] { "Biblioteka Rentalin jest już zainstalowana", "Napraw", "Odinstaluj", "Zamknij" }, VisibleTexts(form));
                }

                // Tekla is gone: only the cached InstalledTSInfo.json knows it.
                Directory.Delete(Path.Combine(host.TeklaData, "bin"));
                using (var form = host.NewMainForm())
                {
                    // Odinstaluj stays because tools are still recorded, but Napraw disappears
                    // once Tekla is missing.
                    Assert.Equal(new[] { "Odinstaluj", "Program Tekla Structures 2022 nie jest zainstalowany", "Zamknij" }, VisibleTexts(form));
                }
            }
        }

        [Fact]
        public void AilTranslatesAlblTextsOfAFormAndPassesOthersThrough()
        {
            // The plk entry of albl_Install holds an escaped newline and backslash; albl_Close has
            // only an enu entry.
            string ail = "string_utf8 albl_Install\n{\n  entry = (\"enu\", \"Install\");\n  entry = (\"plk\", \"Instaluj\\nteraz\\\\\");\n};\n"
                       + "string_utf8 albl_Close\n{\n  entry = (\"enu\", \"Close\");\n};\n";
            var localization = new CSLocalization(Constants.ELanguage.plk, new MemoryStream(Encoding.UTF8.GetBytes(ail)));
            using (var form = new Form { Text = "albl_Install" })
            {
                var panel = new Panel { ContextMenu = new ContextMenu(new[] { new MenuItem("albl_Install") }) };
                var known = new Button { Text = "albl_Install" };
                var otherLanguage = new Label { Text = "albl_Close" };
                var plain = new Label { Text = "Install" };
                panel.Controls.AddRange(new Control[] { known, otherLanguage, plain });
                form.Controls.Add(panel);

                localization.Localize(form);

                // The escapes are decoded: the result holds a real newline and a single backslash.
                Assert.Equal("Instaluj\nteraz\\", form.Text);
                Assert.Equal("Instaluj\nteraz\\", known.Text);
                Assert.Equal("Instaluj\nteraz\\", panel.ContextMenu.MenuItems[0].Text);
                // A key with no plk entry is left as its key text.
                Assert.Equal("albl_Close", otherLanguage.Text);
                // Text that is not an albl_ key passes through unchanged.
                Assert.Equal("Install", plain.Text);
            }

            // Gives "Close", which is both the enu entry and the passed default.
            Assert.Equal("Close", localization.GetText("albl_Close", "Close"));
            // An unknown key with no default comes back as the key itself.
            Assert.Equal("albl_Unknown", localization.GetText("albl_Unknown"));
        }
    }
}
