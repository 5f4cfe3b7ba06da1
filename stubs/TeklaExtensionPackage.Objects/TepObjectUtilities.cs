// Stand-in for Tekla's extension-package library (see README): not the real product. Tekla Structures
// itself is a host and is not rebuilt: its installations are the folders that TS_INSTALL_ROOT names.
namespace Tekla.Structures.TeklaExtensionPackage.Objects
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;

  public class TeklaVersion
  {
    private readonly string version;

    public TeklaVersion(string version)
    {
      this.version = version;
    }

    public override string ToString()
    {
      return this.version;
    }
  }

  public class InstalledTeklaVersionRecord
  {
    public string BinDirectory { get; set; }

    public string DataDirectory { get; set; }

    public string Name { get; set; }

    public TeklaVersion TeklaVersion { get; set; }
  }

  public static class TepObjectUtilities
  {
    public const string InstallRootVariable = "TS_INSTALL_ROOT";

    /// <summary>
    /// Each subfolder of TS_INSTALL_ROOT named like "2022.0" that holds bin/ is one installation;
    /// without the setting there are none.
    /// </summary>
    public static List<InstalledTeklaVersionRecord> GetInstalledTeklaVersionsCompatibleWithTep()
    {
      string root = Environment.GetEnvironmentVariable(InstallRootVariable);
      if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
      {
        return new List<InstalledTeklaVersionRecord>();
      }

      return new DirectoryInfo(root).GetDirectories()
        .Where(folder => Regex.IsMatch(folder.Name, @"^\d+\.\d+$") && Directory.Exists(Path.Combine(folder.FullName, "bin")))
        .Select(folder => new InstalledTeklaVersionRecord
        {
          BinDirectory = Path.Combine(folder.FullName, "bin"),
          DataDirectory = folder.FullName,
          Name = "Tekla Structures " + folder.Name,
          TeklaVersion = new TeklaVersion(folder.Name),
        })
        .ToList();
    }
  }
}
