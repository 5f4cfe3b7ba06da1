/*
 * Holds tool names to skip; Filter returns true, meaning keep, only when no listed name equals the
 * tool's Name exactly, case included.
 */
namespace ZendaTix.InstallerData
{
  using System.Collections.Generic;
  using System.Linq;

  public class IgnoredTools
  {
    public IgnoredTools()
    {
      this.Tools = new List<string>();
    }

    public List<string> Tools { get; private set; }

    public bool Filter(ToolData tool)
    {
      var ignored = Tools.Any(item => tool.Name == item);
      return !ignored;
    }
  }
}
