// Stand-in for Tekla's extension-package library (see README): not the real product.
namespace Tekla.Structures.TeklaExtensionPackage.Objects
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Packaging;
  using System.Linq;

  public class EnvironmentsTracker
  {
    public EnvironmentsTracker(string dataDirectory)
    {
    }
  }

  public class TepInstaller
  {
    private readonly TeklaVersion teklaVersion;
    private readonly string dataDirectory;
    private string packagePath;

    public TepInstaller(TeklaVersion teklaVersion, string dataDirectory, string binDirectory, EnvironmentsTracker environmentsTracker)
    {
      this.teklaVersion = teklaVersion;
      this.dataDirectory = dataDirectory;
    }

    /// <summary>Also names the package that OpenPackageAndInstallFiles installs next.</summary>
    public bool PackageFileExists(string path)
    {
      this.packagePath = path;
      return File.Exists(path);
    }

    /// <summary>
    /// Installs every part of the package under the data directory and writes its install record;
    /// false when the package can't be installed.
    /// </summary>
    public bool OpenPackageAndInstallFiles(bool deleteAfterInstall)
    {
      try
      {
        using (Package package = Package.Open(this.packagePath, FileMode.Open, FileAccess.Read))
        {
          TepInstallationDefinition definition = TepInstallationDefinition.CreateDefinitionFromPackageManifest(package, this.teklaVersion, this.dataDirectory, null);
          if (!definition.IsValidForInstalling)
          {
            return false;
          }

          var product = definition.Product;
          var record = new TepInstalledPackageRecord(this.teklaVersion, product, Path.Combine(TepInstalledPackageRecord.RecordsDirectory(this.dataDirectory), $"{{{product.Name}}}{{{product.Version}}}"));
          var files = new List<string>();
          var folders = new List<string>();
          foreach (PackagePart part in package.GetParts().Where(part => part.Uri != TepInstallationDefinition.ManifestUri && !PackUriHelper.IsRelationshipPartUri(part.Uri)))
          {
            string file = Path.GetFullPath(Path.Combine(this.dataDirectory, Uri.UnescapeDataString(part.Uri.OriginalString).TrimStart('/')));
            for (string folder = Path.GetDirectoryName(file); !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
            {
              folders.Add(folder);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
            using (FileStream target = File.Create(file))
            {
              source.CopyTo(target);
            }

            files.Add(file);
          }

          record.Write(files, folders);
        }

        if (deleteAfterInstall)
        {
          File.Delete(this.packagePath);
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
