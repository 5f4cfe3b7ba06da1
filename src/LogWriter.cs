namespace ZendaTix
{
  using System;
  using System.IO;

  /// <summary>
  /// Appends lines to Constants.FileNameLog in Constants.InstallerFolder. The installer and the
  /// window write from several threads, so each line is written under a lock.
  /// </summary>
  public class LogWriter
  {
    private readonly object sync = new object();

    public void AddGroupSeparator()
    {
      this.WriteLineLog(new string('-', 60));
    }

    public void WriteLineLog(string line)
    {
      lock (this.sync)
      {
        File.AppendAllText(Path.Combine(Constants.InstallerFolder, Constants.FileNameLog), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
      }
    }
  }
}
