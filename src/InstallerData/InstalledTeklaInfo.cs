/*
 * Describes one installed version record with its bin and data directories, name and version
 * string, serializable to JSON under fixed property names. The record-based constructor copies the
 * record and marks it installed, while the default one leaves it not installed. Setting
 * DataDirectory also recomputes InstallRecordsDirectory, so the extensions folder under the data
 * path follows every new value.
 */
namespace ZendaTix.InstallerData
{
  using Newtonsoft.Json;
  using System.IO;
  using TSObjects = Tekla.Structures.TeklaExtensionPackage.Objects;

  public class InstalledTeklaInfo
  {
    private string dataDirectory;

    #region Constructors
    public InstalledTeklaInfo()
    {
      this.IsInstalled = false;
      this.InstallRecordsDirectory = null;
      // Writes the field directly rather than through the setter, so InstallRecordsDirectory stays
      // null until DataDirectory is assigned.
      this.dataDirectory = string.Empty;
    }

    public InstalledTeklaInfo(TSObjects.InstalledTeklaVersionRecord tekla)
    {
      this.BinDirectory = tekla.BinDirectory;
      this.DataDirectory = tekla.DataDirectory;
      this.Name = tekla.Name;
      this.Version = tekla.TeklaVersion.ToString();
      this.InstallRecordsDirectory = null;
      this.IsInstalled = true;
    }
    #endregion Constructors

    #region Public Properties
    [JsonProperty("BinDirectory")]
    public string BinDirectory { get; set; }

    [JsonProperty("DataDirectory")]
    public string DataDirectory
    {
      get
      {
        return dataDirectory;
      }
      set
      {
        dataDirectory = value;
        // Path.Combine throws on a null argument, so assigning null here fails instead of clearing
        // the folder.
        InstallRecordsDirectory = new DirectoryInfo(Path.Combine(dataDirectory, Constants.ExtensionsFolder, Constants.InstalledFolder));
      }
    }

    [JsonIgnore]
    public DirectoryInfo InstallRecordsDirectory { get; private set; }

    /// <summary>
    /// Getter-only and ignored by JSON, so only a constructor sets it: true for the record-based
    /// one, false otherwise.
    /// </summary>
    [JsonIgnore]
    public bool IsInstalled { get; }

    [JsonProperty("Name")]
    public string Name { get; set; }

    [JsonIgnore]
    public TSObjects.TeklaVersion TeklaVersion
    {
      get
      {
        // Parsed anew from Version on every read, so it reflects any later change to that string.
        return new TSObjects.TeklaVersion(Version);
      }
    }

    [JsonProperty("Version")]
    public string Version { get; set; }
    #endregion Public Properties

    #region Public Methods
    public override string ToString()
    {
      return string.Format("{0} - {1}", Name, IsInstalled);
    }
    #endregion Public Methods
  }
}
