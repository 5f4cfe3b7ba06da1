/*
 * Describes one installable tool package by display name, version and either an installed-package
 * record or a package file on disk. Both data-driven constructors build the display name the same
 * way: underscores become spaces, parentheses are removed, a standalone " net " word is dropped,
 * and a last word containing a digit is wrapped in parentheses. Instances sort through CompareTo.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using Tekla.Structures.TeklaExtensionPackage.Objects;

namespace ZendaTix.InstallerData
{
    public class ToolData : IComparable<ToolData>
    {
        private string productName;

        public ToolData(TepInstalledPackageRecord tool)
        {
            this.ProductName = tool.ProductName;
            // For example, "A_B_(x)_net_2021" becomes "A B x 2021" here, then "A B x (2021)"
            // below.
            this.Name = Regex.Replace(tool.ProductName.Replace("_", " ").Replace("(", string.Empty).Replace(")", string.Empty), @" net ", @" ", RegexOptions.IgnoreCase); // "CS_Poland_500-2_NO_Association_2021.0"
            this.Version = tool.ProductVersion;
            this.UninstallRecord = tool;
            var last = this.Name.Split(' ').Last();
            if (last.Any(char.IsDigit))
            {
                // Replace affects each occurrence of the last word, not only the final one.
                this.Name = this.Name.Replace(last, $"({last})");
            }
        }

        public ToolData()
        {
        }

        public ToolData(string tool, string pathOnDrive)
            : this(pathOnDrive)
        {
            tool.SaveResourceToDisk(pathOnDrive);

            // FileInfo caches file state from when it was built in the chained constructor, so it
            // is refreshed to see the file just written.
            this.TSEPPath.Refresh();
        }

        public ToolData(string pathOnDrive)
            : this()
        {
            this.TSEPPath = new FileInfo(pathOnDrive);

            var fileName = Path.GetFileNameWithoutExtension(this.TSEPPath.FullName);
            // The text after the final underscore is the version, e.g. "Foo_Bar_2021.0" gives name
            // "Foo Bar" and version 2021.0; dashes are stripped before parsing.
            var versionPart = fileName.Split('_').Last();

            this.Name = Regex.Replace(fileName.Replace("_" + versionPart, string.Empty).Replace("_", " ").Replace("(", string.Empty).Replace(")", string.Empty), @" net ", @" ", RegexOptions.IgnoreCase); // "CS_Poland_500-2_NO_Association_2021.0"
            this.Version = new Version(versionPart.Replace("-", string.Empty));

            var last = this.Name.Split(' ').Last();
            if (last.Any(char.IsDigit))
            {
                this.Name = this.Name.Replace(last, $"({last})");
            }

            this.UninstallRecord = null;
        }

        /// <summary>
        /// Spaces are turned back into underscores so the check matches the display name built by
        /// the constructors.
        /// </summary>
        public bool IsEnvironment => this.Name.Replace(" ", "_").Contains("CS_Poland_Environment");

        public string Name { get; set; }

        public string ProductName
        {
            get
            {
                // Falls back to Name when no product name was set, as in the file-based
                // constructors.
                return this.productName == null ? this.Name : this.productName;
            }

            set
            {
                this.productName = value;
            }
        }

        public FileInfo TSEPPath { get; set; }

        /// <summary>
        /// Only the record-based constructor sets this, and it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public TepInstalledPackageRecord UninstallRecord { get; set; }

        public Version Version { get; set; }

        public static TepProduct GetPackage(string tsepName)
        {
            using (Package p = Package.Open(tsepName, FileMode.Open, FileAccess.Read))
            {
                TepInstallationDefinition info = TepInstallationDefinition.CreateDefinitionFromPackageManifest(p, new TeklaVersion("5.0"), @"l:\teklastructures\teptest", null);
                // Returns the product only when a definition was built and is valid for
                // installing; otherwise null.
                if (info != null && info.IsValidForInstalling && info.Product != null)
                {
                    return info.Product;
                }
            }

            return null;
        }

        public int CompareTo(ToolData other)
        {
            // Same names sort by version, newest first. Otherwise an environment package sorts ahead
            // of any other, and other names sort by ordinal-culture string comparison.
            var val = this.Name.CompareTo(other.Name);
            if (val == 0)
            {
                // Arguments are reversed so, for versions 2.0 and 1.0, the 2.0 entry gets -1 and
                // sorts first.
                val = other.Version.CompareTo(this.Version);
            }
            else
            {
                if (this.IsEnvironment && !other.IsEnvironment)
                {
                    return -1;
                }
                else if (other.IsEnvironment && !this.IsEnvironment)
                {
                    return 1;
                }
            }

            return val;
        }

        public void DeleteTSEP()
        {
            try
            {
                // Refresh so Exists reflects the current disk state; any failure while deleting is
                // swallowed.
                this.TSEPPath.Refresh();
                if (this.TSEPPath.Exists)
                {
                    this.TSEPPath.Delete();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"[{Name}] [{Version}]";
        }
    }
}
