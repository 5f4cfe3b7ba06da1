// Stand-in for Tekla's extension-package library (see README): not the real product.
namespace Tekla.Structures.TeklaExtensionPackage.Objects
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;

  public class TepUninstaller
  {
    /// <summary>Deletes the files and emptied folders that the record lists, then the record.</summary>
    public bool UninstallProduct(TepInstalledPackageRecord record)
    {
      try
      {
        XElement installed = XDocument.Load(record.InstalledFilesPath).Root;
        foreach (string file in installed.Elements("InstalledFile").Select(element => element.Value).Where(File.Exists))
        {
          File.Delete(file);
        }

        foreach (string folder in installed.Elements("InstalledFolder").Select(element => element.Value).Where(Directory.Exists))
        {
          if (!Directory.EnumerateFileSystemEntries(folder).Any())
          {
            Directory.Delete(folder);
          }
        }

        Directory.Delete(record.RecordDirectory, true);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
