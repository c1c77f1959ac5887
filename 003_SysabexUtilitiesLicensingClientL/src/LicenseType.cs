/*
 * Numeric license codes. Each member's value is set explicitly and does not follow declaration
 * order; for example, StandardPlus is 11 while Enterprise is 2. Reordering members therefore
 * leaves stored values unchanged.
 */
namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Indicates license type.
    /// </summary>
    public enum LicenseType : int
    {
        /// <summary>
        /// Zero is the default of any uninitialised LicenseType field, so an unset license reads as
        /// None.
        /// </summary>
        None             = 0,
        Standard         = 1,
        StandardPlus     = 11,
        Enterprise       = 2,
        Unlimited        = 3,
        Server_1         = 4,
        Server_2         = 5,

        User_70          = 6,
        User_70_200      = 7,
        User_200         = 8,

        OEM              = 9,
        CAL              = 10,

        Developer        = 100,

        WFE_SCP          = 200,
        WFE_SCPPro       = 201,

        GalritraStarter_LM01 = 501,
        Standard_LM02      = 601,
        StandardPlus_LM02  = 602,
        Enterprise_LM02    = 603,

        VersionTrial          = 701,
        MultipleSingleLicense = 702,
        MultipleSiteLicense   = 703,
        SiteLicense2          = 704,
        WorkBoxLicense        = 705,
    }
}
