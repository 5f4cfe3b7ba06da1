using System;
using ZendaTix.UI;

namespace ZendaTix
{
  /// <summary>
  /// Base class where cancel event is implemented
  /// </summary>
  public abstract class Cancelable
  {
    protected bool Canceled { get; set; }

    public Cancelable(MainForm mainForm)
    {
      this.Canceled = false;

      if (mainForm != null)
      {
        // This only sets Canceled. Subclasses must poll it to stop their own work.
        mainForm.CancelRequested += this.OnCanceled;
      }
    }

    /// <summary>
    /// Executes the "OnCanceled" event
    /// </summary>
    /// <param name="sender">The object that calls the method</param>
    /// <param name="eventArgs">The list of event arguments</param>
    public void OnCanceled(object sender, EventArgs eventArgs)
    {
      this.Canceled = true;
    }
  }
}
