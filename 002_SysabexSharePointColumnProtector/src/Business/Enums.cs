/*
 * Three enums with explicit values: item row kinds, an ignore level (ManageList, SiteAdmin, None),
 * and the Display, Edit or All permission mode.
 */
namespace Sysabex.SharePointColumnProtectorPro.Business
{
  public enum ColumnPermissionItemMode
  {
    Header = 0,
    Item = 1,
    AlternatingItem = 2
  }

  public enum IgnoreSCPLevel
  {
    ManageList = 0,
    SiteAdmin = 1,
    None = 2
  }

  public enum SCPPermissionMode
  {
    Display = 0,
    Edit = 1,
    All = 2
  }
}
