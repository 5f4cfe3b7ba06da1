/*
 * Talks to the install server over HTTPS, with the tool version filled into the base address taken
 * from configuration. GetToolsData and DownloadTools both fetch the JSON file listing, keep .tsep
 * entries for the shared or current environment folder, sort them and keep one per name.
 * DownloadTools then drops tools already installed, drops ignored ones using the list
 * GetIgnoreTools builds, and downloads the rest in parallel. Failures are swallowed: methods
 * return empty or partial results and may set ErrorCode. The cookie overrides apply only to
 * requests made through this instance; each method downloads through a separate WebClient.
 */
namespace ZendaTix.OnlineClient
{
  using ZendaTix.InstallerData;
  using ZendaTix.UI;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Security;
  using System.Text;
  using System.Text.RegularExpressions;

  public class FtpClient : WebClient, IOnlineClient
  {
    private const string csServerGetTools = "GetInstallationData.php";
    /// <summary>
    /// The "{0}" slot is filled with Constants.TeklaVersion by every method before a file name is
    /// appended.
    /// </summary>
    private const string csServerLink = "https://downloads.example/install/{0}/";
    // The server address setting (App.config appSettings), csServerLink when none is set.
    private static readonly string serverLink = ConfigurationManager.AppSettings["ServerAddress"] ?? csServerLink;
    /// <summary>
    /// May be null; progress is reported only when it is set.
    /// </summary>
    private readonly MainForm parent;
    private CookieContainer container;

    public FtpClient(MainForm parent)
    {
      this.parent = parent;
      this.ErrorCode = null;
      // These ServicePointManager settings are process-wide, so every later web request in the
      // program uses TLS 1.2 and accepts only certificates with no policy errors.
      ServicePointManager.Expect100Continue = true;
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
      ServicePointManager.ServerCertificateValidationCallback
                = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

      this.container = new CookieContainer();
    }

    /// <summary>
    /// Runs the first constructor, then replaces its fresh cookie container with the supplied one.
    /// </summary>
    public FtpClient(MainForm parent, CookieContainer container)
      : this(parent)
    {
      this.container = container;
    }

    #region Properties
    public CookieContainer CookieContainer
    {
      get { return this.container; }
      set { this.container = value; }
    }

    public ErrorCode ErrorCode { get; set; }

    #endregion Properties

    #region Methods
    /// <summary>
    /// Returns the path of a temporary file holding the installer, or an empty string when the
    /// download fails or returns no bytes.
    /// </summary>
    public string DownloadInstaller()
    {
      var path = string.Empty;
      try
      {
        using (WebClient ftpClient = new WebClient())
        {
          var link = string.Format(serverLink, Constants.TeklaVersion);
          link = string.Format("{0}Rentalin_TS{1}_{2}.exe", link, Constants.TeklaVersion, Constants.EnvironmentName);
          var data = ftpClient.DownloadData(link);
          if (data.Length > 0)
          {
            // GetTempFileName creates the file on disk, and nothing here deletes it.
            path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
          }
        }
      }
      catch
      { }
      return path;
    }

    /// <summary>
    /// Returns the downloaded tools, sorted, keeping only those whose file exists on disk; on
    /// failure it also sets ErrorCode to ErrorCode.Online.
    /// </summary>
    public List<ToolData> DownloadTools(List<ToolData> installedTools, IgnoredTools ignoredTools)
    {
      var result = new List<ToolData>();
      try
      {
        using (WebClient ftpClient = new WebClient())
        {
          var environmentToolsPath = Path.Combine("environments", Constants.EnvironmentName).ToLower();
          var link = string.Format(serverLink, Constants.TeklaVersion);
          var files = JsonConvert.DeserializeObject<List<string>>(ftpClient.DownloadString(link + csServerGetTools))
                               .WhereToolIsTsep(environmentToolsPath)
                               .Select(tool => new FtpTool(link + tool)).ToList();
          // Sorting before DistinctBy decides which entry survives for a duplicated name: the
          // first in sort order.
          files.Sort();

          var tools = files.DistinctBy(file => file.Name).ToList();

          tools.RemoveAll(ftpTool =>
          {
            var installedTool = installedTools.Find(item => item.Name == ftpTool.Name);
            // A tool is skipped when an installed tool shares its Name and CompareTo against it is
            // zero or positive.
            return installedTool != null && ftpTool.CompareTo(installedTool) >= 0;
          });

          var filteredTools = tools.Where(tool => ignoredTools.Filter(tool));

          // Downloads run on worker threads, so additions are locked because List is not
          // thread-safe, and ReportProgress is called from those threads once per finished tool.
          filteredTools.AsParallel().ForAll(ftpTool =>
          {
            ftpTool.Download();
            lock (result)
            {
              result.Add(ftpTool);
            }
            parent?.ReportProgress(true);
          });
        }
      }
      catch (Exception e)
      {
        e.ToString();
        // A failed download inside ForAll also lands here and stops the remaining work; tools
        // already added stay in result.
        ErrorCode = ErrorCode.Online;
      }
      // Keeps only tools whose file actually exists after the download step.
      result.RemoveAll(ftpTool => { return !ftpTool.TSEPPath.Exists; });
      result.Sort();
      return result;
    }

    /// <summary>
    /// Reads the ignore list from a fixed server path, not one built from
    /// Constants.EnvironmentName. All whitespace is removed first, so underscores are the only word
    /// separators. For example, "Frame_net_Tool_3" becomes "Frame net Tool 3", then "Frame Tool 3",
    /// then "Frame Tool (3)". On any failure it returns an empty list.
    /// </summary>
    public IgnoredTools GetIgnoreTools()
    {
      var ignoredTools = new IgnoredTools();
      try
      {
        using (WebClient ftpClient = new WebClient())
        {
          var link = string.Format(serverLink, Constants.TeklaVersion);
          // Encoding.Default decodes with the system's default code page.
          var data = Encoding.Default.GetString(ftpClient.DownloadData(link + "Environments/Poland/IgnoreTool.INI"));
          var tools = data
                      .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                      .Select(line => Regex.Replace(line, @"\s+", ""))
                      .Where(line => line != string.Empty && !line.StartsWith("//"))
                      .Select(name => Regex.Replace(name.Replace("_", " ").Replace("(", string.Empty).Replace(")", string.Empty), " net ", " ", RegexOptions.IgnoreCase))
                      .Select(name =>
          {
            var splittedByName = name.Split(' ');
            var lastString = splittedByName.Last();

            if (lastString.Any(char.IsDigit))
            {
              return name.Replace(lastString, string.Format("({0})", lastString));
            }

            return name;
          }).ToList();
          ignoredTools.Tools.AddRange(tools);
        }
      }
      catch
      { }
      return ignoredTools;
    }

    /// <summary>
    /// Performs the same listing, sorting and de-duplication as DownloadTools without any download;
    /// because AddRange is the last step, a failure leaves the result empty and sets ErrorCode.
    /// </summary>
    public List<ToolData> GetToolsData()
    {
      var result = new List<ToolData>();
      try
      {
        using (WebClient ftpClient = new WebClient())
        {
          var link = string.Format(serverLink, Constants.TeklaVersion);
          var environmentToolsPath = Path.Combine("environments", Constants.EnvironmentName).ToLower();
          var files = JsonConvert.DeserializeObject<List<string>>(ftpClient.DownloadString(link + csServerGetTools))
                               .WhereToolIsTsep(environmentToolsPath)
                               .Select(tool => new FtpTool(link + tool)).ToList();
          files.Sort();

          result.AddRange(files.DistinctBy(file => file.Name));
        }
      }
      catch (Exception e)
      {
        e.ToString();
        this.ErrorCode = ErrorCode.Online;
      }
      return result;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
      var request = base.GetWebRequest(address);
      // Only HTTP requests can carry the shared cookie container.
      if (request is HttpWebRequest)
        (request as HttpWebRequest).CookieContainer = container;

      return request;
    }

    protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
    {
      var response = base.GetWebResponse(request, result);
      ReadCookies(response);
      return response;
    }

    protected override WebResponse GetWebResponse(WebRequest request)
    {
      var response = base.GetWebResponse(request);
      ReadCookies(response);
      return response;
    }

    /// <summary>
    /// Copies each HTTP response's cookies into the shared container so later requests from this
    /// instance send them back.
    /// </summary>
    private void ReadCookies(WebResponse r)
    {
      var response = r as HttpWebResponse;
      if (response != null)
      {
        CookieCollection cookies = response.Cookies;
        container.Add(cookies);
      }
    }
    #endregion Methods
  }
}
