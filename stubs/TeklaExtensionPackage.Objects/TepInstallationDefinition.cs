// Stand-in for Tekla's extension-package library (see README): not the real product.
// A .tsep here is an OPC package whose part /manifest.xml reads
// <Product Name="CS_Poland_Environment_2022.0" Version="1.0" Manufacturer="Rentalin" />;
// every other part installs at its part path under the data directory.
namespace Tekla.Structures.TeklaExtensionPackage.Objects
{
  using System;
  using System.IO;
  using System.IO.Packaging;
  using System.Xml.Linq;

  public class TepProduct
  {
    public string Name { get; set; }

    public Version Version { get; set; }

    public string Manufacturer { get; set; }
  }

  public class TepInstallationDefinition
  {
    public static readonly Uri ManifestUri = new Uri("/manifest.xml", UriKind.Relative);

    public bool IsValidForInstalling => this.Product != null;

    public TepProduct Product { get; private set; }

    public static TepInstallationDefinition CreateDefinitionFromPackageManifest(Package package, TeklaVersion teklaVersion, string targetDirectory, object settings)
    {
      var definition = new TepInstallationDefinition();
      if (package.PartExists(ManifestUri))
      {
        using (Stream stream = package.GetPart(ManifestUri).GetStream(FileMode.Open, FileAccess.Read))
        {
          XElement product = XDocument.Load(stream).Element("Product");
          string name = (string)product?.Attribute("Name");
          if (!string.IsNullOrEmpty(name) && Version.TryParse((string)product.Attribute("Version"), out Version version))
          {
            definition.Product = new TepProduct { Name = name, Version = version, Manufacturer = (string)product.Attribute("Manufacturer") };
          }
        }
      }

      return definition;
    }
  }
}
