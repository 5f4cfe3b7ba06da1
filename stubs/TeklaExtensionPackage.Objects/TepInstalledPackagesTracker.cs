// Stand-in for Tekla's extension-package library (see README): not the real product.
// An install record is the folder <DataDirectory>/Extensions/Installed/{ProductName}{Version}
// holding UninstallRecord/InstalledFiles.xml: the product on its root element, then the
// InstalledFile and InstalledFolder elements (full paths, folders deepest first).
namespace Tekla.Structures.TeklaExtensionPackage.Objects
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;

  public class TepInstalledPackageRecord
  {
    internal TepInstalledPackageRecord(TeklaVersion teklaVersion, TepProduct product, string recordDirectory)
    {
      this.ProductName = product.Name;
      this.ProductVersion = product.Version;
      this.Manufacturer = product.Manufacturer;
      this.DescriptiveName = $"{teklaVersion} {product.Name} {product.Version}";
      this.RecordDirectory = recordDirectory;
    }

    public string ProductName { get; }

    public Version ProductVersion { get; }

    public string Manufacturer { get; }

    public string DescriptiveName { get; }

    internal string RecordDirectory { get; }

    internal string InstalledFilesPath => InstalledFilesPathIn(this.RecordDirectory);

    internal static string RecordsDirectory(string dataDirectory)
    {
      return Path.Combine(dataDirectory, "Extensions", "Installed");
    }

    /// <summary>The record in the folder, or null when it holds none that can be read.</summary>
    internal static TepInstalledPackageRecord Read(string recordDirectory, TeklaVersion teklaVersion)
    {
      try
      {
        XElement root = XDocument.Load(InstalledFilesPathIn(recordDirectory)).Root;
        var product = new TepProduct
        {
          Name = (string)root.Attribute("ProductName"),
          Version = Version.Parse((string)root.Attribute("ProductVersion")),
          Manufacturer = (string)root.Attribute("Manufacturer"),
        };
        return new TepInstalledPackageRecord(teklaVersion, product, recordDirectory);
      }
      catch (Exception)
      {
        return null;
      }
    }

    internal void Write(IEnumerable<string> files, IEnumerable<string> folders)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(this.InstalledFilesPath));
      new XElement(
        "InstalledFiles",
        new XAttribute("ProductName", this.ProductName),
        new XAttribute("ProductVersion", this.ProductVersion),
        new XAttribute("Manufacturer", this.Manufacturer ?? string.Empty),
        files.Select(file => new XElement("InstalledFile", file)),
        folders.OrderByDescending(folder => folder.Length).Select(folder => new XElement("InstalledFolder", folder)))
        .Save(this.InstalledFilesPath);
    }

    private static string InstalledFilesPathIn(string recordDirectory)
    {
      return Path.Combine(recordDirectory, "UninstallRecord", "InstalledFiles.xml");
    }
  }

  public class TepInstalledPackagesTracker
  {
    public TepInstalledPackagesTracker()
    {
      this.UpdatePackageRecordsForAllTeklaVersions();
    }

    public List<TepInstalledPackageRecord> PackageRecords { get; } = new List<TepInstalledPackageRecord>();

    /// <summary>Reads the install records of every installation found again.</summary>
    public void UpdatePackageRecordsForAllTeklaVersions()
    {
      this.PackageRecords.Clear();
      foreach (InstalledTeklaVersionRecord tekla in TepObjectUtilities.GetInstalledTeklaVersionsCompatibleWithTep())
      {
        var records = new DirectoryInfo(TepInstalledPackageRecord.RecordsDirectory(tekla.DataDirectory));
        if (records.Exists)
        {
          this.PackageRecords.AddRange(records.GetDirectories()
            .Select(folder => TepInstalledPackageRecord.Read(folder.FullName, tekla.TeklaVersion))
            .Where(record => record != null));
        }
      }
    }
  }
}
