namespace ElvoTia
{
  using System.Drawing;

  /// <summary>
  /// One message of the window's list; MainForm draws it in its colour, bold when Bold is set.
  /// </summary>
  public class ListBoxItem
  {
    public ListBoxItem(string message, Color itemColor, bool bold)
    {
      this.Message = message;
      this.ItemColor = itemColor;
      this.Bold = bold;
    }

    public bool Bold { get; }

    public Color ItemColor { get; }

    public string Message { get; }
  }
}
