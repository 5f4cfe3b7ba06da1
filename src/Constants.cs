/*
 * Holds the installer's shared enums and fixed names: install actions, message kinds, supported
 * language codes, command-line switches, file and folder names, registry paths, resource prefixes
 * and the target version. Most members are compile-time constants. InstallerFolder is the only
 * member whose value depends on the machine: it is a static field, computed once when the type is
 * first used, by combining the Windows folder with "Installer" and InstallerGUID. Because
 * InstallerGUID is a const, that initializer does not depend on the order in which the fields are
 * declared.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace ZendaTix
{
  public static class Constants
  {
    public enum EAction
    {
      Install,
      Repair,
      Uninstall,
    }

    public enum EMessageType
    {
      Info,
      Warning,
      Error,
      VersionData,
    }

    /// <summary>
    /// Member names are three-letter codes. CSLocalization turns the chosen member into a string
    /// with ToString() and uses it as the key into each label's translations, and its ail parser
    /// only accepts quoted codes of exactly three letters. Renaming a member therefore changes the
    /// lookup key. The enum's numeric values follow declaration order, so plk is 12, the value
    /// written to the registry.
    /// </summary>
    public enum ELanguage
    {
      [Description("English")]
      enu,
      [Description("Chinese - simplified")]
      chs,
      [Description("Chinese - traditional")]
      cht,
      [Description("Czech")]
      csy,
      [Description("German")]
      deu,
      [Description("Spanish")]
      esp,
      [Description("French")]
      fra,
      [Description("Hungarian")]
      hun,
      [Description("Italian")]
      ita,
      [Description("Japanese")]
      jpn,
      [Description("Korean")]
      kor,
      [Description("Dutch")]
      nld,
      [Description("Polish")]
      plk,
      [Description("Portuguese - Brazilian")]
      ptb,
      [Description("Portuguese")]
      ptg,
      [Description("Russian")]
      rus,
    }

    /// <summary>
    /// The switches are joined after the update installer's path, for example "&lt;path&gt;
    /// -uninstallAppManager -updateInstaller", to build the uninstall and modify commands in the
    /// registry.
    /// </summary>
    public const string ApplicationManagerUninstall = "-uninstallAppManager";
    public const string ApplicationManagerRepair = "-repairAppManager";
    public static string InstallerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Installer", Constants.InstallerGUID);
    public const string ApplicationUpdateInstaller = "-updateInstaller";

    public const string ToolbarModelFileNameBase64 = "YWxibF91cF9GdWxsLS1tYWluX21lbnUueG1s";
    public const string ToolbarDrawingFileNameBase64 = "YWxibF91cF9GdWxsLS1lZGl0X2RyYXdfbWVudS54bWw=";

    public const string ProcessNameTS = "TeklaStructures";

    public const string fileNameAIL = "ZendaTix.ail";
    /// <summary>
    /// The {0} placeholder must be filled through string.Format before this name is usable as a
    /// path.
    /// </summary>
    public const string fileNameReg = @"reg\CS_All_Toolbars_TS{0}.reg";
    public const string fileNameUnReg = @"reg\CS_Remove_Toolbars_TS{0}.reg";
    public const string fileNameEnvironmentsZip = "environments.zip";
    public const string FileNameModelToolBar = "CS_Model_Toolbars.xml";
    public const string FileNameDrawingToolBar = "CS_Drawings_Toolbars.xml";
    public const string FileNameToolsIni = "CS_Tools_and_macros.ini";
    public const string FileNameInstaller = "CS_Library.exe";
    public const string FileNameInstallerUpdate = "CS_LibraryUpdate.exe";
    public const string FileNameUnZip = "Ionic.Zip.dll";
    public const string FileNameLog = "ZendaTix.log";
    public const string dirBackupData = "backupData";
    public const string uninstallRegKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    public const string environmentRegKeyPathFirst = @"SOFTWARE\Wow6432Node\Tekla\Structures Environments";
    public const string environmentRegKeyPathSecond = @"SOFTWARE\Tekla\Structures Environments";
    public const string ToolsZipFile = "CS_Tools.zip";
    public const string XSDATADIR = "XSDATADIR";
    public const string Rentalin = "Rentalin";
    
    public const string ResourceMask = "ZendaTix.Tools.";
    public const string ResourceMask03 = "ZendaTix.Resources.dll.";
    
    public const string TeklaExtensionPackageCommonUtilities = "TeklaExtensionPackage.CommonUtilities.dll";
    public const string TeklaExtensionPackageObjects = "TeklaExtensionPackage.Objects.dll";
    public const string InstalledEnviromentsFiles = "InstalledEnviromentsFiles.dat";
    public const string InstalledTools = "InstalledTools.json";
    public const string InstalledTSInfo = "InstalledTSInfo.json";
    public const string ExtensionsFolder = "Extensions";
    public const string InstalledFolder = "Installed";
    public const string InstallerGUID = "{d7abc90b-c257-4693-93e5-9d56f39d99ca}";
    public const string TeklaVersion = "2022";
    public const string TeklaVersionCode = "2022.0";
    /// <summary>
    /// Written to the registry as a QWord by CreateUninstallerToProgramsAndFeatures, so reordering
    /// ELanguage changes the stored number.
    /// </summary>
    public const ELanguage InstallLanguage = ELanguage.plk;
    public const string EnvironmentName = "Poland";
  }
}
