/*
 * Sets up and removes the process-wide state the installer reads: a unique temp root with a
 * version folder under TS_INSTALL_ROOT, Constants.InstallerFolder and the current directory, which
 * is why tests must not run in parallel. It builds .tsep packages and starts the Python download
 * server over Root/server. It reaches MainForm's private fields and handlers through reflection,
 * both to read its list and progress bar and to run its background work on the test thread. A test
 * creates a host, may start the server, makes forms with NewMainForm, runs them with Run and
 * disposes the host, which drops the registry entry and the whole root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZendaTix.InstallerData;
using ZendaTix.UI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendaTix.Tests
{
    /// <summary>
    /// A fresh host for one test: its own Tekla root (TS_INSTALL_ROOT), installer folder and
    /// working folder, where FtpTool puts its downloads.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// With tekla false only Root/ts is created, so no installation is found; otherwise
        /// ts/2022.0/bin makes 2022.0 an installation, because the folder name is two dotted
        /// numbers and it holds bin.
        /// </summary>
        public TestHost(bool tekla = true)
        {
            Root = Path.Combine(Path.GetTempPath(), "zendatix-" + Guid.NewGuid().ToString("N"));
            TeklaData = Path.Combine(Root, "ts", "2022.0");
            Directory.CreateDirectory(tekla ? Path.Combine(TeklaData, "bin") : Path.Combine(Root, "ts"));
            // These globals are set for each host and are not restored by Dispose; the next
            // TestHost overwrites them.
            Constants.InstallerFolder = Path.Combine(Root, "Installer");
            Directory.CreateDirectory(Constants.InstallerFolder);
            Environment.SetEnvironmentVariable("TS_INSTALL_ROOT", Path.Combine(Root, "ts"));
            // A child process started with no working directory, such as the downloaded installer,
            // also starts here.
            Environment.CurrentDirectory = Root;
        }

        public string Root { get; }

        public string TeklaData { get; }

        /// <summary>The folder of install/2022 that the test's download server serves.</summary>
        public string ServerFolder(string folder = "")
        {
            // The server serves Root/server, so a folder such as "Tools" maps to
            // install/2022/Tools below it.
            return Path.Combine(Root, "server", "install", "2022", folder);
        }

        /// <summary>
        /// The download server stand-in on the port that the tests' App.config names, until
        /// disposed.
        /// </summary>
        public IDisposable StartServer()
        {
            // Walks up from the test binaries until a folder holds stubs/download_server.py; if
            // none does, GetDirectoryName ends at null and Path.Combine throws
            // ArgumentNullException.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "stubs", "download_server.py")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }

            Directory.CreateDirectory(ServerFolder());
            var server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(stubs, "stubs", "download_server.py")}\" \"{Path.Combine(Root, "server")}\" 8766") { UseShellExecute = false });
            // Waits up to 100 × 100 ms = 10 s for the port to accept a connection; if it never
            // does, the loop just ends and no error is raised here.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 8766).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            return new Stopper(server);
        }

        /// <summary>
        /// Throws FileNotFoundException if nothing has been logged yet, since the file is read
        /// directly.
        /// </summary>
        public string Log => File.ReadAllText(Path.Combine(Constants.InstallerFolder, Constants.FileNameLog));

        public static CSLocalization Localization()
        {
            return new CSLocalization(Constants.InstallLanguage, typeof(Constants).Assembly.GetManifestResourceStream(Constants.fileNameAIL));
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField give null, so the
        /// call throws NullReferenceException.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static Installer InstallerOf(MainForm form)
        {
            return Field<Installer>(form, "installer");
        }

        /// <summary>The messages of the window's list, with their colours.</summary>
        public static string[] Messages(MainForm form)
        {
            // Each entry is the colour name and the text, e.g. "Red: ..." for an error, the form
            // the tests compare against.
            return Field<ListBox>(form, "lbMessages").Items.Cast<ElvoTia.ListBoxItem>().Select(item => $"{item.ItemColor.Name}: {item.Message}").ToArray();
        }

        /// <summary>
        /// The window as the start creates it, once its thread has sized the progress bar to the
        /// server's tools (so no Invoke arrives later).
        /// </summary>
        public MainForm NewMainForm(Constants.EAction action = Constants.EAction.Install)
        {
            // The form is built with the same arguments Program passes but is never shown, so its
            // handlers run only when Run calls them.
            var form = new MainForm(action, Localization(), new LogWriter(), true);
            var bar = Field<ProgressBar>(form, "progressBar");
            // ProgressBar.Maximum starts at 100; this waits up to 300 × 50 ms = 15 s for the
            // form's thread to change it and returns anyway if it never does.
            for (int i = 0; i < 300 && bar.Maximum == 100; i++)
            {
                Thread.Sleep(50);
            }

            return form;
        }

        /// <summary>
        /// Runs the form's background work for its action on this thread, then its completion.
        /// </summary>
        public static void Run(MainForm form, Constants.EAction action)
        {
            // Set first so the work runs the requested job even on a form created for Install.
            form.Action = action;
            Exception error = null;
            try
            {
                // Reflection wraps any exception from the handler in TargetInvocationException;
                // its inner exception goes to RunWorkerCompleted as Error, as a BackgroundWorker
                // would pass it, so failures reach the form's completion code instead of ending
                // the test.
                Invoke(form, "BackgroundWorkerDoWork", Field<object>(form, "backgroundWorker"), new System.ComponentModel.DoWorkEventArgs(null));
            }
            catch (TargetInvocationException e)
            {
                error = e.InnerException;
            }

            Invoke(form, "RunWorkerCompleted", form, new System.ComponentModel.RunWorkerCompletedEventArgs(null, error, false));
        }

        /// <summary>A .tsep whose manifest names the product (none when productName is null).</summary>
        public string Package(string folder, string productName, string version, params string[] files)
        {
            Directory.CreateDirectory(folder);
            // Named {product}_{version}.tsep, e.g. CS_Beam_Tools_2022.0_1.1.tsep, so two versions
            // don't collide; FileMode.Create overwrites a package of the same name.
            string path = Path.Combine(folder, $"{productName ?? "CS_Broken"}_{version}.tsep");
            using (Package package = System.IO.Packaging.Package.Open(path, FileMode.Create))
            {
                if (productName != null)
                {
                    // Only the manifest gives the package a product; without it the package is not
                    // valid for installing.
                    WritePart(package, "/manifest.xml", $"<Product Name=\"{productName}\" Version=\"{version}\" Manufacturer=\"Rentalin\" />");
                }

                foreach (string file in files)
                {
                    // Each file becomes a part at /{file}, which the install writes at that path
                    // under the data folder.
                    WritePart(package, "/" + file, productName + " " + version);
                }
            }

            return path;
        }

        public void Dispose()
        {
            // The registry entry lies outside Root, so it must be removed separately.
            Extensions.RemoveFromProgramsAndFeatures();
            // Leaves Root before deleting it, because Windows can't remove a directory that is a
            // process's current one.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(Root, true);
        }

        private sealed class Stopper : IDisposable
        {
            private readonly Process process;

            public Stopper(Process process)
            {
                this.process = process;
            }

            public void Dispose()
            {
                // Waits for the exit so the server is gone before a later test starts another on
                // the same port.
                process.Kill();
                process.WaitForExit();
            }
        }

        private static void Invoke(object owner, string method, params object[] arguments)
        {
            // Calls a private instance method by name; a wrong name makes GetMethod give null and
            // the call throw.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
        }

        private static void WritePart(Package package, string uri, string text)
        {
            // Parts are plain text holding the product and version, enough for the tests' checks
            // that files exist.
            PackagePart part = package.CreatePart(new Uri(uri, UriKind.Relative), "text/plain");
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (Stream stream = part.GetStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
