/*
 * Represents a tool listed on the server; its name is the file name taken from the URL. Download
 * reads the whole file into memory, writes it to TSEPPath and refreshes TSEPPath so Exists
 * reflects the new file.
 */
namespace ZendaTix.OnlineClient
{
  using ZendaTix.InstallerData;
  using System.IO;
  using System.Net;

  public class FtpTool : ToolData
  {
    private readonly string ftpPath;

    public FtpTool(string file)
      : base(Path.GetFileName(file))
    {
      this.ftpPath = file;
    }

    public void Download()
    {
      using (WebClient ftpClient = new WebClient())
      {
        var data = ftpClient.DownloadData(ftpPath);
        File.WriteAllBytes(this.TSEPPath.FullName, data);
        this.TSEPPath.Refresh();
      }
    }
  }
}
