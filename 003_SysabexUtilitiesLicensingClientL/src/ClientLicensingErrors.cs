namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Errors of a product's licence record; the number is kept as the record's last error and
    /// names the resource licensingerror_&lt;number&gt; that the licence pages show.
    /// </summary>
    public enum ClientLicensingErrors
    {
        NoError = 0,
        ProductNameIsNull = 1,
        VersionFormatIncorrect = 2,
        VersionIsNull = 3,
        XmlReadError = 4,
        XmlWriteError = 5,
        XmlIOError = 6,
        UnknownParameterType = 7,
        DateOfVerificationLowerThenInstall = 8,
        ProductKeyError = 9,
        TrialDaysMissingMatch = 10,
        V2KeyIsNotCorrect = 11
    }
}
