/*
 * Numeric error codes carried by ClientLicensingException. They fall into a 10000 range for
 * parameter, licensing and trial checks, a 15000 range for encryption, storage and XML conversion
 * failures, and 16001 for license-info loading. Several names share a value, so a code read back
 * as a number cannot tell those names apart, and converting such a value to its name may give
 * either one.
 */
namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    //1. 5 digits
    //2. digit.  (10000, 20000 applications)
    //3. digit.  (1000 internal error codes which are gauge to the licensing applications)
    //4. and 5. digit. (100 codes )
    internal enum ErrorCodes
    {
        UnknownError = 10000,
        #region Security and Licensing Error Codes
        ParameterIsNull = 10001,
        ParameterIsOutOfRange = 10002,
        ParameterValueIsDifferent = 10003,
        EnumairableObjectIsNull = 10004,
        EnumerableObjectIsEmpty = 10005,
        XmlSerializeOperationFailed = 10006,
        XmlDeserializeOperationFailed = 10007,
        InvalidOperation = 10008,
        ListItemIndexOutOfRange = 10009,
        InvalidProductVersion = 10010,
        WebPartPropertyAlreadyExist = 10011,
        /// <summary>
        /// Raised by the checksum routine in ClientLicensingTool when building a checksum fails.
        /// </summary>
        ChecksumCalculationFailed = 10072,

        #region Licensing Error Codes

        InvalidProductKey = 10100,
        DateTimeOutOfRange = 10101,
        PeriodOutOfRange = 10102,
        TypeOutOfRange = 10103,
        TimeCheckError = 10104,
        IsExpired = 10105,
        ProductKeyNotAvailable = 10106,
        DateValueIsDifferent = 10107,
        ProductKeyAlreadyExist = 10108,
        PlainIsNull = 10109,
        CipherIsNull = 10110,
        /// <summary>
        /// Raised both when a submodule is created for an unknown parent and when a submodule's
        /// parent "p" node is missing from the stored XML.
        /// </summary>
        CanNotInstalledSubmoduleBecauseMajarModuleMissing = 10111,
        ProductAlreadyInstalled = 10112,
        /// <summary>
        /// Raised by UninstallProduct for a product name not in the catalogue.
        /// </summary>
        ProductNameIsInvalid = 10113,
        UnknownSubmoduleCantLoad = 10114,
        UnknownProductCanNotCombinedWithMajorModule = 10115,
        CantCalculateProductValueToCreateResponseKey = 10116,
        CantCalculateChallengeValueToCreateResponseKey = 10117,
        CantUpdateProductKey = 10118,

        // Deneme modu ile ilgili hatalar
        TrialOutOfRange = 10120,
        TrialKeyAlreadyGenerated = 10121,
        TrialKeyCodeIsInvalid = 10122,
        TrialKeyExpired = 10123,
        TrialKeyIsWrong = 10124,
        /// <summary>
        /// CharsCountIsBad shares 10911 with Reserved_10911, BadIndex shares 10902 with
        /// ProductKeyCanNotSaveToProtection, and InvalidNumber shares 10901 with
        /// ProductKeyCanNotReadFromProtection.
        /// </summary>
        CharsCountIsBad = 10911,
        BadIndex = 10902,
        InvalidNumber = 10901,

        #endregion

        #region Protected properties exceptions

        ProductKeyCanNotReadFromProtection = 10901,
        ProductKeyCanNotSaveToProtection = 10902,

        PropertyBag1ProductKeyCanNotRead = 10903,
        PropertyBag1ProductKeyCanNotSave = 10904,

        LicenseCanNotReadFromProtection = 10906,
        LicenseCanNotSaveToProtection = 10907,

        PropertyBag2LicenseInformationCanNotRead = 10908,
        PropertyBag2LicenseInformationCanNotSave = 10909,

        Reserved_10910 = 10910,
        Reserved_10911 = 10911,

        #endregion

        #endregion

        ParameterTypeOutOfRange = 15001,
        SaltIsNull = 15002,
        SaltIsEmpty = 15003,
        CipherTextIsNull = 15004,
        CipherTextIsEmpty = 15005,
        EncryptedValueIsNull = 15006,
        EncryptedValueIsEmpty = 15007,
        OperationalErrorOnCalculation = 15008,
        OperationalErrorOnBase93 = 15009,
        UpdateOperationError = 15010,
        ConvertXmlToProductInfoOperationFailed = 15011,
        UpdateProductInformationOperationError = 15012,
        ConvertProductInfoToXmlOperationFailed = 15013,
        UpdateLicenseInformationOperationError = 15014,
        ConvertXmlToLicenseOperationFailed = 15015,
        ConvertLicenseToXmlOperationFailed = 15016,
        LicenseInformationNotLoading = 15017,
        NotSupportedSpObject = 15018,
        SpObjectNotInitilization = 15019,
        UnKnownProductInSharePointProperty = 15020,
        /// <summary>
        /// Used when the stored checksum does not match the decrypted document.
        /// </summary>
        ProductKeyCanNotProtected = 15021,
        /// <summary>
        /// Used for farm read failures and for a stored document property that is present but
        /// empty.
        /// </summary>
        LicenseCanNotProtected = 15022,
        /// <summary>
        /// Used when writing the document to the farm fails.
        /// </summary>
        ProductKeyCanNotDeProtected = 15023,
        LicenseCanNotDeProtected = 15024,
        /// <summary>
        /// Shares 15024 with LicenseCanNotDeProtected.
        /// </summary>
        LicenseCanNotSave = 15024,
        UnsupportedSaltLength = 15026,
        UnsupportedPassworkLength = 15027,
        UnsupportedKeyLength = 15031,
        UnsupportedIvLength = 15032,

        LicenseInformationCanNotEncryted = 15033,
        LicenseInformationCanNotDecrypted = 15034,
        LicenseInformationCanNotSaved = 15035,
        LicenseInformationCanNotRead = 15036,
        LicenseInformationCrcError = 15037,
        /// <summary>
        /// Thrown by ParseSmallInt for input longer than five characters.
        /// </summary>
        BadFormat = 15041,
        
        #region License Info Exceptions (16000)
        
        LicenseInfoCanNotBeLoad = 16001,
        
        #endregion

        Reserved_30909 = 30909
    }
}
