/*
 * Pairs a numeric code with a message; the static Online and ToolInstall slots hold shared
 * instances that clients copy into their own error property.
 */
namespace ZendaTix.InstallerData
{
  public class ErrorCode
  {
    public ErrorCode(int code, string message)
      : this()
    {
      this.Code = code;
      this.Message = message;
    }

    private ErrorCode()
    {
      this.Code = 0;
      this.Message = string.Empty;
    }

    public static ErrorCode Online { get; set; }

    public static ErrorCode ToolInstall { get; set; }

    public int Code { get; private set; }

    public string Message { get; private set; }
  }
}
