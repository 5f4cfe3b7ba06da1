namespace ZendaTix
{
  using System;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Windows.Forms;
  using ZendaTix.UI;

  internal static class Program
  {
    /// <summary>
    /// Runs the action that the command line names (Install when it names none) in the window,
    /// and returns the window's exit code. With -updateInstaller the newest installer is
    /// downloaded and started with the action's flag instead; the action runs here when none
    /// could be downloaded.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
      string actionFlag = args.FirstOrDefault(arg => arg == Constants.ApplicationManagerRepair || arg == Constants.ApplicationManagerUninstall);
      Constants.EAction action = actionFlag == Constants.ApplicationManagerRepair ? Constants.EAction.Repair
        : actionFlag == Constants.ApplicationManagerUninstall ? Constants.EAction.Uninstall
        : Constants.EAction.Install;

      // The installer keeps its records and log here and fails when the folder is missing.
      Directory.CreateDirectory(Constants.InstallerFolder);

      if (args.Contains(Constants.ApplicationUpdateInstaller))
      {
        OnlineClient.IOnlineClient onlineClient = new OnlineClient.FtpClient(null);
        string newInstaller = onlineClient.DownloadInstaller();
        if (!string.IsNullOrEmpty(newInstaller))
        {
          // The download is a temp file, which only starts without the shell.
          Process.Start(new ProcessStartInfo(newInstaller, actionFlag ?? string.Empty) { UseShellExecute = false });
          return 0;
        }
      }

      CSLocalization localization;
      using (Stream ail = Assembly.GetExecutingAssembly().GetManifestResourceStream(Constants.fileNameAIL))
      {
        localization = new CSLocalization(Constants.InstallLanguage, ail);
      }

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      using (MainForm mainForm = new MainForm(action, localization, new LogWriter(), true))
      {
        // Mono does not dock a panel of an AutoSize form that is shown later, so the second page
        // would stay below the window there; once the window is shown, its size stays as it is.
        mainForm.Shown += (sender, e) =>
        {
          Size clientSize = mainForm.ClientSize;
          mainForm.AutoSize = false;
          mainForm.ClientSize = clientSize;
        };
        Application.Run(mainForm);
        return mainForm.ExitCode;
      }
    }
  }
}
