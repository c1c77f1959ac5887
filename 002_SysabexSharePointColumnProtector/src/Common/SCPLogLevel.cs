/*
 * Log levels whose numbers grow from Unexpected at 10 to Verbose at 100.
 */
namespace Sysabex.SharePointColumnProtectorPro.Common
{
  public enum SCPLogLevel
  {
    Unexpected = 10,
    Monitorable = 15,
    High = 20,
    Medium = 50,
    Verbose = 100
  }
}
