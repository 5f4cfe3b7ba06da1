namespace ElvoTia
{
  using System.Drawing;

  /// <summary>
  /// One message of the window's list; MainForm draws it in its colour, bold when Bolt is set.
  /// </summary>
  public class ListBoxItem
  {
    public ListBoxItem(string message, Color itemColor, bool bolt)
    {
      this.Message = message;
      this.ItemColor = itemColor;
      this.Bolt = bolt;
    }

    public bool Bolt { get; }

    public Color ItemColor { get; }

    public string Message { get; }
  }
}
