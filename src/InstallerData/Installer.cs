/*
 * Installs and removes Tekla extension packages (.tsep) for the single Tekla Structures version
 * named by Constants.TeklaVersionCode, and keeps a JSON file listing the tools it has installed.
 * The constructor picks the target installation (detected, read from a cached JSON file, or found
 * at one of two default folders), queues the packages embedded in the assembly and starts a
 * background thread that builds the package tracker and fills InstalledTools. The batch methods
 * join that thread and work through TepInstaller or TepUninstaller, then refresh the tracker,
 * rebuild the lists with UpdateRecords and rewrite the saved list. The two Special variants
 * instead delete the files named in each package's install record and rewrite only the saved list.
 * Failures reach the user through the parent form, the log and the ErrorCode property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Tekla.Structures.TeklaExtensionPackage.Objects;

namespace ZendaTix.InstallerData
{
    /// <summary>
    /// Takes the parent form and passes it to the Cancelable base; every call on parent is
    /// null-conditional, so the class also runs with no form attached.
    /// </summary>
    internal class Installer : Cancelable
    {
        /// <summary>
        /// Holds the installations detected at construction, plus at most one cached or
        /// default-folder entry added after them, so CurrentTekla prefers a detected match.
        /// </summary>
        private readonly List<InstalledTeklaInfo> allInstalledTekla;
        /// <summary>
        /// JSON file holding ToolsToUnInstall; the constructor reads it and each batch method
        /// rewrites it.
        /// </summary>
        private readonly FileInfo installedFileInfo;
        /// <summary>
        /// JSON cache of the detected installation, read back on a later run when detection finds
        /// nothing.
        /// </summary>
        private readonly FileInfo installedTSVersionInfo;
        private readonly JsonSerializerSettings jsonSerializerSettings;
        private readonly LogWriter logWriter;
        private readonly UI.MainForm parent;
        /// <summary>
        /// Background thread that builds allInstalledTseps and fills the lists; each public method
        /// that depends on its results calls Join before using them.
        /// </summary>
        private readonly Thread startGetTeklaInfo;
        private readonly TepInstaller tepInstaller;
        private readonly TepUninstaller tepUninstaller;
        /// <summary>
        /// Not readonly because the background thread assigns it; it stays null until that thread
        /// runs.
        /// </summary>
        private TepInstalledPackagesTracker allInstalledTseps;

        public Installer(LogWriter logWriter, UI.MainForm parent = null) : base(parent)
        {
            this.logWriter = logWriter;
            // Online and ToolInstall are static members of the ErrorCode type, and they are
            // assigned again on every construction. The error-handling and install methods later
            // copy these values into the ErrorCode property.
            ErrorCode.Online = new ErrorCode(1, "albl_Connection_to_the_internet_or_Rentalin_server_was_lost");
            ErrorCode.ToolInstall = new ErrorCode(2, "albl_SetupIsNotComplete");

            jsonSerializerSettings = new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented };
            jsonSerializerSettings.Converters.Add(new VersionConverter());
            this.parent = parent;
            installedFileInfo = new FileInfo(Path.Combine(Constants.InstallerFolder, Constants.InstalledTools));
            installedTSVersionInfo = new FileInfo(Path.Combine(Constants.InstallerFolder, Constants.InstalledTSInfo));
            IgnoredTools = new IgnoredTools();
            ToolsToUnInstall = new List<ToolData>();
            InstalledTools = new List<ToolData>();
            ToolsToInstall = new List<ToolData>();
            tepUninstaller = new TepUninstaller();

            if (installedFileInfo.Exists)
            {
                // Before the background thread reconciles it, ToolsToUnInstall holds exactly what
                // the previous run saved.
                ToolsToUnInstall.AddRange(JsonConvert.DeserializeObject<List<ToolData>>(File.ReadAllText(installedFileInfo.FullName), new VersionConverter()));
            }

            // Each installation that the TEP library reports as compatible is wrapped in an
            // InstalledTeklaInfo; the list may hold other versions, which CurrentTekla filters
            // out.
            allInstalledTekla = TepObjectUtilities.GetInstalledTeklaVersionsCompatibleWithTep().Select(tekla => { return new InstalledTeklaInfo(tekla); })
                                                                                               .ToList();

            // The background thread builds allInstalledTseps, so every method that reads that
            // tracker or the three tool lists must call startGetTeklaInfo.Join first. The tool
            // lists are plain List<T> and are not locked.
            // Only an installation that detection found has records for the tracker: cached and
            // fallback entries, added below, leave ToolsToUnInstall with the entries read from disk.
            bool teklaDetected = CurrentTekla != null;
            // The thread is only built here and is started at the end of the constructor, so it
            // sees the fully queued ToolsToInstall.
            startGetTeklaInfo = new Thread(() =>
            {
                // The tracker is created on this thread, so any read of allInstalledTseps before
                // Join can see null.
                allInstalledTseps = new TepInstalledPackagesTracker();
                if (teklaDetected)
                {
                    // UpdateRecords rebuilds InstalledTools from the tracker and drops saved
                    // entries that the tracker does not confirm.
                    UpdateRecords();
                }

                // Sorting here and after each batch method keeps the logs and the saved file in a
                // stable order.
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();
                ToolsToInstall.Sort();

                if (InstalledTools.Count > 0)
                {
                    this.logWriter.AddGroupSeparator();
                    this.logWriter.WriteLineLog("Installed tools:");
                    InstalledTools.ForEach(tool =>
                    {
                        this.logWriter.WriteLineLog(tool.ToString());
                    });
                    this.logWriter.AddGroupSeparator();
                }

                // The thread starts once the constructor has queued the bundled packages.
                if (ToolsToInstall.Count > 0)
                {
                    this.logWriter.AddGroupSeparator();
                    this.logWriter.WriteLineLog("Tools to install:");
                    ToolsToInstall.ForEach(tool =>
                    {
                        this.logWriter.WriteLineLog(tool.ToString());
                    });
                    this.logWriter.AddGroupSeparator();
                }
            });
            // CurrentTekla is evaluated again at each use, so adding a cached or default entry
            // below changes what it returns later in this constructor.
            if (CurrentTekla != null)
            {
                // Only a detected installation is cached, and the file is overwritten on every run
                // where detection succeeds.
                File.WriteAllText(installedTSVersionInfo.FullName, JsonConvert.SerializeObject(CurrentTekla, jsonSerializerSettings));
            }
            else if (installedTSVersionInfo.Exists)
            {
                // An unreadable or malformed cache file is ignored, which leaves detection to the
                // default-folder search below.
                try
                {
                    // The cached entry becomes CurrentTekla only if its Version equals
                    // Constants.TeklaVersionCode; otherwise the default-folder search still runs.
                    allInstalledTekla.Add(JsonConvert.DeserializeObject<InstalledTeklaInfo>(File.ReadAllText(installedTSVersionInfo.FullName)));
                }
                catch { }
            }
            // Reached when neither detection nor the cache produced a matching entry.
            if (CurrentTekla == null)
            {
                // The default entries use Constants.TeklaVersionCode as their Version so that
                // CurrentTekla matches them. For example, with a code of "2022.0" the first
                // candidate's data folder is C:\ProgramData\Trimble\Tekla Structures\2022.0.
                InstalledTeklaInfo programFilesTekla = new InstalledTeklaInfo
                {
                    BinDirectory = string.Format(@"C:\Program Files\Tekla Structures\{0}\bin", Constants.TeklaVersionCode),
                    DataDirectory = string.Format(@"C:\ProgramData\Trimble\Tekla Structures\{0}", Constants.TeklaVersionCode),
                    Name = Constants.TeklaVersionCode,
                    Version = Constants.TeklaVersionCode
                };
                InstalledTeklaInfo rootFolderTekla = new InstalledTeklaInfo
                {
                    BinDirectory = string.Format(@"C:\TeklaStructures\{0}\bin", Constants.TeklaVersionCode),
                    DataDirectory = string.Format(@"C:\TeklaStructures\{0}", Constants.TeklaVersionCode),
                    Name = Constants.TeklaVersionCode,
                    Version = Constants.TeklaVersionCode
                };
                // Only the data folder's existence is checked, the Program Files layout is tried
                // before the root-folder one, and at most one of the two is added.
                if (Directory.Exists(programFilesTekla.DataDirectory))
                {
                    allInstalledTekla.Add(programFilesTekla);
                }
                else if (Directory.Exists(rootFolderTekla.DataDirectory))
                {
                    allInstalledTekla.Add(rootFolderTekla);
                }
            }

            // WindowsIdentity is disposable, so it is released right after its account name is
            // logged.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                this.logWriter.WriteLineLog(identity.Name);
            }
            this.logWriter.WriteLineLog("Tekla info");
            // Non-null here for a detected, cached or default-folder installation alike; only in
            // those cases is tepInstaller created and are bundled packages queued.
            if (CurrentTekla != null)
            {
                this.logWriter.WriteLineLog(CurrentTekla.Version);
                this.logWriter.WriteLineLog(CurrentTekla.DataDirectory);
                this.logWriter.WriteLineLog(CurrentTekla.BinDirectory);
                DriveInfo driveInfo = new DriveInfo(CurrentTekla.DataDirectory);
                this.logWriter.WriteLineLog($"Drive {driveInfo.Name}");
                this.logWriter.WriteLineLog($"  Drive type: {driveInfo.DriveType}");
                // DriveInfo throws on the label, format and space properties when the drive is not
                // ready, so those lines run only when IsReady is true.
                if (driveInfo.IsReady)
                {
                    this.logWriter.WriteLineLog($"  Volume label: {driveInfo.VolumeLabel}");
                    this.logWriter.WriteLineLog($"  File system: {driveInfo.DriveFormat}");
                    this.logWriter.WriteLineLog($"  Available space to current user:{driveInfo.AvailableFreeSpace,15} bytes");
                    this.logWriter.WriteLineLog($"  Total available space:          {driveInfo.TotalFreeSpace,15} bytes");
                    this.logWriter.WriteLineLog($"  Total size of drive:            {driveInfo.TotalSize,15} bytes");
                }
                this.logWriter.AddGroupSeparator();
                // tepInstaller is assigned only in this branch; when no installation matches, it
                // stays null.
                tepInstaller = new TepInstaller(CurrentTekla.TeklaVersion, CurrentTekla.DataDirectory, CurrentTekla.BinDirectory, new EnvironmentsTracker(CurrentTekla.DataDirectory));

                // Packages bundled as embedded resources ending in ".tsep" are queued for install.
                // Each is given a file path under the installer folder, named after the resource
                // with the "ZendaTix.Tools." prefix removed.
                foreach (string resource in Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(resource => resource.EndsWith(".tsep")))
                {
                    FileInfo file = new FileInfo(Path.Combine(Constants.InstallerFolder, resource.Replace(Constants.ResourceMask, string.Empty)));
                    // Each queued ToolData keeps both the resource name and the target path, which
                    // InstallPackage later checks through TSEPPath.
                    ToolsToInstall.Add(new ToolData(resource, file.FullName));
                }
            }
            else
            {
                this.logWriter.WriteLineLog($"Tekla version: {Constants.TeklaVersion} isn't installed.");
            }

            startGetTeklaInfo.Start();
        }

        /// <summary>
        /// Returns the first entry whose Version equals Constants.TeklaVersionCode, or null when
        /// none does. Because the getter runs a query on each call, callers that read it repeatedly
        /// can see a different result after allInstalledTekla changes.
        /// </summary>
        public InstalledTeklaInfo CurrentTekla
        {
            get
            {
                return allInstalledTekla.Where(version => version.Version == Constants.TeklaVersionCode)
                                        .FirstOrDefault();
            }
        }

        /// <summary>
        /// Null until something fails; each later failure overwrites it, so it holds the most
        /// recent error only.
        /// </summary>
        public ErrorCode ErrorCode { get; set; }

        public IgnoredTools IgnoredTools { get; private set; }

        public List<ToolData> InstalledTools { get; }

        public List<ToolData> ToolsToInstall { get; }

        public List<ToolData> ToolsToUnInstall { get; }

        /// <summary>
        /// Does nothing when update is false. Otherwise it replaces IgnoredTools with the server's
        /// list; on an exception it falls back to an empty list and ErrorCode.Online, and the user
        /// is not messaged.
        /// </summary>
        public void DownloadListOfIgnoredTools(bool update)
        {
            if (update)
            {
                logWriter.WriteLineLog("Get list of ignored tools");
                try
                {
                    OnlineClient.IOnlineClient onlineClient = new OnlineClient.FtpClient(parent);
                    // A client-reported error does not throw, so the list it returned is kept
                    // while ErrorCode is also set.
                    IgnoredTools = onlineClient.GetIgnoreTools();

                    if (onlineClient.ErrorCode != null)
                    {
                        ErrorCode = onlineClient.ErrorCode;
                        parent?.WriteMessage(Constants.EMessageType.Error, onlineClient.ErrorCode.Message);
                    }
                }
                catch (Exception ex)
                {
                    logWriter.WriteLineLog("Get list of ignored tools failed");
                    ex.ToString();
                    IgnoredTools = new IgnoredTools();
                    ErrorCode = ErrorCode.Online;
                }
            }
        }

        /// <summary>
        /// Does nothing when update is false. Otherwise it replaces the queue (including the
        /// bundled packages) with what the server supplies for the current InstalledTools and
        /// IgnoredTools.
        /// </summary>
        public void DownloadNewOnlineTools(bool update)
        {
            if (update)
            {
                logWriter.WriteLineLog("Download new tools");
                try
                {
                    // Join is needed because InstalledTools is passed to the download and
                    // ToolsToInstall is cleared while the thread might still be sorting and
                    // logging them.
                    startGetTeklaInfo.Join();
                    OnlineClient.IOnlineClient onlineClient = new OnlineClient.FtpClient(parent);
                    ToolsToInstall.Clear();
                    ToolsToInstall.AddRange(onlineClient.DownloadTools(InstalledTools, IgnoredTools));

                    if (onlineClient.ErrorCode != null)
                    {
                        ErrorCode = onlineClient.ErrorCode;
                        parent?.WriteMessage(Constants.EMessageType.Error, onlineClient.ErrorCode.Message);
                    }
                }
                catch (Exception ex)
                {
                    logWriter.WriteLineLog("Download new tools failed");
                    logWriter.WriteLineLog(ex.ToString());
                    // On failure the queue is left empty, so a following InstallTools reports that
                    // there is nothing to install.
                    ToolsToInstall.Clear();
                    ErrorCode = ErrorCode.Online;
                }
            }
        }

        /// <summary>
        /// Any exception yields an empty list, so callers cannot tell a failed request from an
        /// empty server list.
        /// </summary>
        public List<ToolData> GetOnlineToolsData()
        {
            try
            {
                OnlineClient.IOnlineClient onlineClient = new OnlineClient.FtpClient(parent);
                return onlineClient.GetToolsData();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return new List<ToolData>();
            }
        }

        /// <summary>
        /// Installs only queued tools with IsEnvironment set and returns true when each of them
        /// installed; an empty queue also returns true.
        /// </summary>
        public bool InstallEnvironments(bool deleteTSEPAfterInstall = false)
        {
            startGetTeklaInfo.Join();
            List<ToolData> environments = ToolsToInstall.Where(item => item.IsEnvironment).ToList();
            if (environments.Count > 0)
            {
                // Environments leave the queue before installation, so a later InstallTools never
                // retries them, including the ones that fail here.
                ToolsToInstall.RemoveAll(item => item.IsEnvironment);
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_Installed_environment_");

                environments.RemoveAll(tool =>
                {
                    bool installed = InstallPackage(tool, deleteTSEPAfterInstall);
                    if (installed)
                    {
                        parent?.WriteMessage(Constants.EMessageType.Info, tool.Name);
                        // Added as the queued ToolData; UpdateRecords below swaps it for the
                        // tracker-built entry with the same name and version, or drops it if none
                        // exists.
                        ToolsToUnInstall.Add(tool);
                        logWriter.WriteLineLog($"{tool} was installed successfully");
                    }
                    else
                    {
                        parent?.WriteMessage(Constants.EMessageType.Info, tool.Name);
                        logWriter.WriteLineLog($"{tool} installation failed");
                    }
                    return installed;
                });

                // The tracker has to be refreshed before UpdateRecords, because UpdateRecords
                // reads its PackageRecords to rebuild InstalledTools.
                allInstalledTseps.UpdatePackageRecordsForAllTeklaVersions();
                UpdateRecords();
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();
                // The saved list is written after UpdateRecords, so only tools the tracker
                // confirms are persisted.
                File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            }
            else
            {
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_No_environment_for_install");
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_You_have_already_the_newest_version_installed");
            }
            if (environments.Count != 0)
            {
                ErrorCode = ErrorCode.ToolInstall;
            }
            return environments.Count == 0;
        }

        /// <summary>
        /// Installs one package into CurrentTekla through tepInstaller, first removing any
        /// installed tool with the same name. It reports progress once per call on either outcome,
        /// and it does not update InstalledTools or ToolsToUnInstall with the new tool; callers do
        /// that.
        /// </summary>
        public bool InstallPackage(ToolData toolToInstall, bool deleteTSEPAfterInstall = false)
        {
            // The match is by name only, so any installed version is removed first. For example,
            // installing 1.3 of a tool over its 1.2 uninstalls 1.2 even if the 1.3 install then
            // fails.
            ToolData previous = InstalledTools.Find(tool => tool.Name == toolToInstall.Name);
            if (previous != null && previous.UninstallRecord != null)
            {
                tepUninstaller.UninstallProduct(previous.UninstallRecord);
                // The same name is dropped from the saved list so the removed version is not
                // written back later.
                ToolData toRemove = ToolsToUnInstall.Find(x => x.Name == previous.Name);
                if (toRemove != null)
                {
                    ToolsToUnInstall.Remove(toRemove);
                }
            }

            // OpenPackageAndInstallFiles is given no path; it follows this PackageFileExists call
            // on the same tepInstaller, so the two must stay in this order.
            if (tepInstaller.PackageFileExists(toolToInstall.TSEPPath.FullName))
            {
                if (tepInstaller.OpenPackageAndInstallFiles(deleteTSEPAfterInstall))
                {
                    parent?.ReportProgress(true);
                    return true;
                }
                else
                {
                    parent?.WriteMessage(Constants.EMessageType.Error, "albl_Installation_of_tool_failed_", toolToInstall.Name);
                    logWriter.WriteLineLog($"Error: {toolToInstall} package installation failed.");
                    logWriter.WriteLineLog($"Error: {toolToInstall.TSEPPath.FullName} TSEP manager wasn't able to install package.");
                }
            }
            else
            {
                parent?.WriteMessage(Constants.EMessageType.Error, "albl_Installation_of_tool_failed_", toolToInstall.Name);
                logWriter.WriteLineLog($"Error: {toolToInstall} package installation failed.");
                logWriter.WriteLineLog($"Error: {toolToInstall.TSEPPath.FullName} install package didn't exists");
            }

            parent?.ReportProgress(true);
            return false;
        }

        /// <summary>
        /// Installs every queued tool and returns true when the queue ends empty. Tools that fail
        /// remain in ToolsToInstall, so a caller can inspect them or call again.
        /// </summary>
        public bool InstallTools(bool deleteTSEPAfterInstall = false)
        {
            startGetTeklaInfo.Join();
            if (ToolsToInstall.Count > 0)
            {
                logWriter.WriteLineLog("Install tools");
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_Installed_tools_");
                // The predicate returns true on success, so RemoveAll takes each installed tool
                // out of the queue as it goes.
                ToolsToInstall.RemoveAll(tool =>
                {
                    bool installed = InstallPackage(tool, deleteTSEPAfterInstall);
                    if (installed)
                    {
                        parent?.WriteMessage(Constants.EMessageType.Info, tool.Name);
                        ToolsToUnInstall.Add(tool);
                        logWriter.WriteLineLog($"{tool} was installed successfully");
                    }
                    else
                    {
                        parent?.WriteMessage(Constants.EMessageType.Info, tool.Name);
                        logWriter.WriteLineLog($"{tool} installation failed");
                    }
                    return installed;
                });

                allInstalledTseps.UpdatePackageRecordsForAllTeklaVersions();
                UpdateRecords();
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();
                // The saved list is written after UpdateRecords, so only tools the tracker
                // confirms are persisted.
                File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            }
            else
            {
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_No_tools_for_install");
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_You_have_already_the_newest_version_installed");
            }
            // A non-empty queue here means at least one install failed.
            if (ToolsToInstall.Count != 0)
            {
                ErrorCode = ErrorCode.ToolInstall;
            }

            return ToolsToInstall.Count == 0;
        }

        /// <summary>
        /// Returns true only when a running process with the Tekla process name was started from
        /// CurrentTekla's bin folder. It returns false when CurrentTekla is null or nothing
        /// matches.
        /// </summary>
        public bool TeklaIsRunning()
        {
            bool ret = false;
            Process[] teklaProcesses = Process.GetProcessesByName(Constants.ProcessNameTS);
            for (int i = 0; CurrentTekla != null && i < teklaProcesses.Length && !ret; i++)
            {
                // The paths are compared as exact strings, and the loop stops at the first match
                // because ret ends the for condition.
                ret = CurrentTekla.BinDirectory == new FileInfo(teklaProcesses[i].MainModule.FileName).Directory.FullName;
            }
            return ret;
        }

        /// <summary>
        /// Uninstalls saved tools marked as environments through the TEP uninstaller and returns
        /// false if any of them fails. Entries without an UninstallRecord are skipped and do not
        /// affect the result.
        /// </summary>
        public bool UnInstallEnvironments()
        {
            bool ret = true;
            startGetTeklaInfo.Join();
            List<ToolData> environments = ToolsToUnInstall.Where(item => item.IsEnvironment).ToList();
            if (environments.Count > 0)
            {
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_UnInstalled_environment_");
                foreach (ToolData tool in environments)
                {
                    if (tool.UninstallRecord != null)
                    {
                        ret &= UnInstallPackage(tool.UninstallRecord);
                    }
                }
                // Whatever the outcome, the tracker refresh and UpdateRecords then drop from
                // ToolsToUnInstall every entry the tracker no longer lists.
                allInstalledTseps.UpdatePackageRecordsForAllTeklaVersions();
                UpdateRecords();
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();
                File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            }
            return ret;
        }

        /// <summary>
        /// Removes saved environments by deleting the files their install records list, without the
        /// TEP uninstaller and without refreshing the tracker, so InstalledTools is not rebuilt
        /// here. ret is never changed, so the method returns true.
        /// </summary>
        public bool UnInstallEnvironmentsSpecial()
        {
            bool ret = true;
            startGetTeklaInfo.Join();
            List<ToolData> environments = ToolsToUnInstall.Where(item => item.IsEnvironment).ToList();
            if (environments.Count > 0)
            {
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_UnInstalled_environment_");
                foreach (ToolData tool in environments)
                {
                    // The folder pattern is built from product name and version in braces. For
                    // example, ProductName "Foo" and Version "1.2" search for "{Foo}{1.2}*", and
                    // only the first match is used.
                    DirectoryInfo directory = CurrentTekla.InstallRecordsDirectory
                        .GetDirectories($"{{{tool.ProductName}}}{{{tool.Version}}}*", SearchOption.TopDirectoryOnly)
                        .FirstOrDefault();

                    if (directory != null && directory.Exists)
                    {
                        FileInfo installRecord = new FileInfo(Path.Combine(directory.FullName, "UninstallRecord", "InstalledFiles.xml"));
                        if (installRecord.Exists)
                        {
                            XmlDocument xmlDocument = new XmlDocument();
                            xmlDocument.Load(installRecord.FullName);
                            XmlNodeList files = xmlDocument.GetElementsByTagName("InstalledFile");
                            XmlNodeList folders = xmlDocument.GetElementsByTagName("InstalledFolder");
                            // Files are deleted before folders so that folders emptied by these
                            // deletions can pass the emptiness check below. Setting Normal first
                            // clears a read-only flag that would block File.Delete.
                            foreach (XmlElement item in files)
                            {
                                try
                                {
                                    FileInfo file = new FileInfo(item.InnerText);
                                    if (file.Exists)
                                    {
                                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                                        File.Delete(file.FullName);
                                    }
                                }
                                catch { }
                            }
                            foreach (XmlNode item in folders)
                            {
                                try
                                {
                                    DirectoryInfo folder = new DirectoryInfo(item.InnerText);
                                    // A listed folder is removed only when it is empty, so folders
                                    // still holding unlisted content are kept. Folders are handled
                                    // in record order, so a parent that comes before its child is
                                    // not yet empty and stays.
                                    if (folder.Exists && Directory.GetFiles(folder.FullName).Length == 0 && Directory.GetDirectories(folder.FullName).Length == 0)
                                    {
                                        folder.Attributes = FileAttributes.Normal;
                                        folder.Delete();
                                    }
                                }
                                catch { }
                            }
                        }

                        try
                        {
                            // The record folder itself is then deleted recursively; without it the
                            // tracker would keep listing the package.
                            directory.Attributes = FileAttributes.Normal;
                            directory.Delete(true);
                        }
                        catch { }
                    }
                    parent?.ReportProgress(true);
                    parent?.WriteMessage(Constants.EMessageType.Info, tool.ProductName);
                }
                // Every environment is dropped from the saved list whether or not its files were
                // deleted.
                ToolsToUnInstall.RemoveAll(x => environments.Contains(x));
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();
                File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            }
            return ret;
        }

        /// <summary>
        /// Uninstalls saved tools for which IgnoredTools.Filter returns false, and returns false if
        /// any TEP uninstall of them fails. Entries without an UninstallRecord are skipped.
        /// </summary>
        public bool UnInstallIgnoredTools()
        {
            bool ret = true;
            startGetTeklaInfo.Join();

            List<ToolData> toUninstall = ToolsToUnInstall.Where(item => !IgnoredTools.Filter(item)).ToList();
            if (toUninstall.Count > 0)
            {
                logWriter.WriteLineLog("Uninstall ignored tools");
                parent?.WriteMessage(Constants.EMessageType.Info, "albl_UnInstalled_tools_");
                foreach (ToolData tool in toUninstall)
                {
                    if (tool.UninstallRecord != null)
                    {
                        bool uninstalled = UnInstallPackage(tool.UninstallRecord);
                        if (uninstalled)
                        {
                            logWriter.WriteLineLog($"{tool} was uninstalled successfully");
                        }
                        else
                        {
                            logWriter.WriteLineLog($"{tool} uninstallation failed");
                            logWriter.WriteLineLog($"Error: {tool.TSEPPath.FullName} TSEP manager wasn't able to install package.");
                        }
                        ret &= uninstalled;
                    }
                }
                // Saved entries whose uninstall succeeded disappear from the tracker, so
                // UpdateRecords drops them before the list is written.
                allInstalledTseps.UpdatePackageRecordsForAllTeklaVersions();
                UpdateRecords();
                InstalledTools.Sort();
                ToolsToUnInstall.Sort();

                File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            }
            return ret;
        }

        /// <summary>
        /// Shows progress and the product name before the uninstall, so the form updates even when
        /// TepUninstaller reports failure.
        /// </summary>
        public bool UnInstallPackage(TepInstalledPackageRecord tool)
        {
            parent?.ReportProgress(true);
            parent?.WriteMessage(Constants.EMessageType.Info, tool.ProductName);
            return tepUninstaller.UninstallProduct(tool);
        }

        /// <summary>
        /// With hardCore set it removes every tool in InstalledTools, which the tracker built, not
        /// just the saved list. Without it only ToolsToUnInstall is processed. In both cases it
        /// refreshes, reconciles and saves, and returns false if any uninstall fails.
        /// </summary>
        public bool UnInstallTools(bool hardCore = false)
        {
            bool ret = true;

            parent?.WriteMessage(Constants.EMessageType.Info, "albl_UnInstalled_tools_");
            startGetTeklaInfo.Join();
            if (hardCore)
            {
                logWriter.WriteLineLog("HardCore - UnInstallation");
                // UnInstallPackage does not change either list, so iterating InstalledTools or
                // ToolsToUnInstall directly with foreach is allowed here.
                foreach (ToolData tool in InstalledTools)
                {
                    if (tool.UninstallRecord != null)
                    {
                        bool uninstalled = UnInstallPackage(tool.UninstallRecord);
                        if (uninstalled)
                        {
                            logWriter.WriteLineLog($"{tool} was uninstalled successfully");
                        }
                        else
                        {
                            logWriter.WriteLineLog($"{tool} uninstallation failed");
                            logWriter.WriteLineLog($"Error: {tool.TSEPPath.FullName} TSEP manager wasn't able to install package.");
                        }
                        ret &= uninstalled;
                    }
                }
            }
            else
            {
                logWriter.WriteLineLog("UnInstallation");
                foreach (ToolData tool in ToolsToUnInstall)
                {
                    if (tool.UninstallRecord != null)
                    {
                        bool uninstalled = UnInstallPackage(tool.UninstallRecord);
                        if (uninstalled)
                        {
                            logWriter.WriteLineLog($"{tool} was uninstalled successfully");
                        }
                        else
                        {
                            logWriter.WriteLineLog($"{tool} uninstallation failed");
                            logWriter.WriteLineLog($"Error: {tool.TSEPPath.FullName} TSEP manager wasn't able to install package.");
                        }
                        ret &= uninstalled;
                    }
                }
            }
            // This runs even when nothing was uninstalled, so the saved file is always brought in
            // line with the tracker.
            allInstalledTseps.UpdatePackageRecordsForAllTeklaVersions();
            UpdateRecords();
            InstalledTools.Sort();
            ToolsToUnInstall.Sort();

            File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));

            return ret;
        }

        /// <summary>
        /// Removes every saved tool by deleting the files listed in its install record, as
        /// UnInstallEnvironmentsSpecial does, then empties the saved list. ret is never changed, so
        /// the method returns true.
        /// </summary>
        public bool UnInstallToolsSpecial()
        {
            bool ret = true;
            parent?.WriteMessage(Constants.EMessageType.Info, "albl_UnInstalled_tools_");
            logWriter.WriteLineLog("UnInstallation");
            startGetTeklaInfo.Join();
            // Nothing is removed from ToolsToUnInstall inside this loop, which is required because
            // foreach over a List throws if the list changes during iteration.
            foreach (ToolData tool in ToolsToUnInstall)
            {
                DirectoryInfo directory = CurrentTekla.InstallRecordsDirectory
                    .GetDirectories($"{{{tool.ProductName}}}{{{tool.Version}}}*", SearchOption.TopDirectoryOnly)
                    .FirstOrDefault();

                if (directory != null && directory.Exists)
                {
                    FileInfo installRecord = new FileInfo(Path.Combine(directory.FullName, "UninstallRecord", "InstalledFiles.xml"));
                    if (installRecord.Exists)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(installRecord.FullName);
                        XmlNodeList files = xmlDocument.GetElementsByTagName("InstalledFile");
                        XmlNodeList folders = xmlDocument.GetElementsByTagName("InstalledFolder");
                        foreach (XmlElement item in files)
                        {
                            try
                            {
                                FileInfo file = new FileInfo(item.InnerText);
                                if (file.Exists)
                                {
                                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                                    File.Delete(file.FullName);
                                }
                            }
                            catch { }
                        }
                        foreach (XmlNode item in folders)
                        {
                            try
                            {
                                DirectoryInfo folder = new DirectoryInfo(item.InnerText);
                                if (folder.Exists && Directory.GetFiles(folder.FullName).Length == 0 && Directory.GetDirectories(folder.FullName).Length == 0)
                                {
                                    folder.Attributes = FileAttributes.Normal;
                                    folder.Delete();
                                }
                            }
                            catch { }
                        }
                    }

                    try
                    {
                        directory.Attributes = FileAttributes.Normal;
                        directory.Delete(true);
                    }
                    catch { }
                }
                parent?.ReportProgress(true);
                parent?.WriteMessage(Constants.EMessageType.Info, tool.ProductName);
            }
            // The list is cleared whatever happened to each tool's files, so the saved file
            // becomes an empty JSON array.
            ToolsToUnInstall.Clear();
            InstalledTools.Sort();
            ToolsToUnInstall.Sort();

            File.WriteAllText(installedFileInfo.FullName, JsonConvert.SerializeObject(ToolsToUnInstall, jsonSerializerSettings));
            return ret;
        }

        /// <summary>
        /// Rebuilds InstalledTools from the package tracker and reconciles ToolsToUnInstall against
        /// it. allInstalledTseps must already be built, so call this only after the background
        /// thread has finished or from inside it.
        /// </summary>
        protected void UpdateRecords()
        {
            // InstalledTools is rebuilt from scratch on each call, so entries for removed packages
            // disappear.
            InstalledTools.Clear();
            // Only packages whose Manufacturer is "Rentalin" and whose DescriptiveName begins with
            // the current version string count as installed. For example, with Version "2022.0", a
            // name starting "2022.0" is kept and one starting "2021.0" is dropped.
            InstalledTools.AddRange(allInstalledTseps.PackageRecords.Where(tool => tool.Manufacturer == Constants.Rentalin && CurrentTekla != null && tool.DescriptiveName.StartsWith(CurrentTekla.Version)).Select(x => new ToolData(x)));
            // Walks backward, replacing each saved entry with the InstalledTools entry that has
            // the same Name and Version, or with null when none matches. For example, saved [A
            // 1.0, B 2.0] with only A 1.0 installed becomes [A, null] and then [A].
            for (int i = ToolsToUnInstall.Count - 1; i > -1; i--)
            {
                // Find runs before the assignment, so the lambda still reads the old entry at
                // index i.
                ToolsToUnInstall[i] = InstalledTools.Find(x => x.Name == ToolsToUnInstall[i].Name && x.Version == ToolsToUnInstall[i].Version);
            }
            // The nulls are removed only after the loop, so the indexes stay valid while it runs.
            ToolsToUnInstall.RemoveAll(x => x == null);
        }
    }
}
