/*
 * Flags enum of five states, with implicit values zero through four.
 */
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business
{
  [System.Flags]
  internal enum SCPExistence
  {
    None,
    Full,
    Incorrect,
    Old,
    TrialExpired
  }
}
