namespace ZendaTix
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Windows.Forms;
  using ZendaTix.UI;

  internal static class Program
  {
    /// <summary>
    /// Runs the action that the command line names (Install when it names none) in the window,
    /// and returns the window's exit code.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
      Constants.EAction action = args.Contains(Constants.ApplicationManagerRepair) ? Constants.EAction.Repair
        : args.Contains(Constants.ApplicationManagerUninstall) ? Constants.EAction.Uninstall
        : Constants.EAction.Install;

      // The installer keeps its records and log here and fails when the folder is missing.
      Directory.CreateDirectory(Constants.InstallerFolder);

      CSLocalization localization;
      using (Stream ail = Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.fileNameAIL))
      {
        localization = new CSLocalization(Constants.InstallLanguage, ail);
      }

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      using (MainForm mainForm = new MainForm(action, localization, new LogWriter(), true))
      {
        Application.Run(mainForm);
        return mainForm.ExitCode;
      }
    }
  }
}
