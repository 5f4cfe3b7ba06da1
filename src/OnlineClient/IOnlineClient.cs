/*
 * Contract for an online source that lists tools, fetches the installer and tool packages, and
 * reports an error code.
 */
using System.Collections.Generic;

using ZendaTix.InstallerData;

namespace ZendaTix.OnlineClient
{
    public interface IOnlineClient
    {
        ErrorCode ErrorCode { get; set; }

        string DownloadInstaller();

        List<ToolData> DownloadTools(List<ToolData> installedTools, IgnoredTools ignoredTools);

        IgnoredTools GetIgnoreTools();

        List<ToolData> GetToolsData();
    }
}
