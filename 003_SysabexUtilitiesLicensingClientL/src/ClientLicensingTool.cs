/*
 * Keeps a product-license catalogue as one XML document in the local SharePoint farm's property
 * bag, stored encrypted next to an encrypted checksum and a save-flag timestamp, and exposes it as
 * a static cache of ProductLicensingInfo entries. Every public member first calls LoadLicenseInfo.
 * That method compares the farm's save flag with the last value seen, and when it differs or
 * nothing is cached, it decrypts, checksum-checks and parses the document and rebuilds the entry
 * list. Changes go back through MergeProductNode, which edits the XML and calls
 * StoreLicenseInfoXml to rewrite all three properties. Failures reset the shared static state so
 * the next call reloads from the farm. A second group of methods turns product keys into dashed
 * two-digit codes and back, and checks trial keys.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Sysabex.Utilities.Licensing.ClientLicensing.Parameters;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Globalization;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// The private constructor prevents instances, so all state lives in static fields shared by
    /// every caller in the process.
    /// </summary>
    public sealed class ClientLicensingTool
    {
        #region Private constants

        /// <summary>
        /// Encrypted constant; DecryptConstant with a GenerateRandom(24, 5) key yields the farm
        /// property name that holds the encrypted license document.
        /// </summary>
        private const string ENC_SALT = "ib4Fv2M89ZTPwGD/NCPvOA==";
        /// <summary>
        /// Decrypts with a GenerateRandom(24, 8) key to the property name holding the encrypted
        /// checksum of that document.
        /// </summary>
        private const string MAPPED_CHARS_SALT = "+JQwLcQ7EWuVDkPC1KOvOg==";
        /// <summary>
        /// Decrypts, also with GenerateRandom(24, 8), to the name of the save-flag property whose
        /// timestamp value signals that the stored document changed.
        /// </summary>
        private const string AES_INIT_VECT = "yDTz9h3uEQuH7xXiQIITUw==";
        /// <summary>
        /// Decrypts with GenerateRandom(67, 13) to a comma-separated table; a character's position
        /// in it becomes its two-digit number in key codes.
        /// </summary>
        private const string MAPPED_CHARS = "/7Fih9KlEH81/hrC7o8HHs4ZpirZvk8Jt2R0gZD/jF6E8iuPMfLhFpaSWysAaNCNdzNDwH7jE/MzqsOfCbdxoDrbf+FUyoQ/9/ED0Ylet4JGya5e7myNwmMtnJCDoHvKh3Xcbd7rDxk1m1sEz03S689BbQq5RiIYVGVXmr1lELD0JHhEkSBAO3MTrICvKTL4a/OCgA7d3TWRqjE9kY6iMkWxw297bm8n/MS7S//pYfGHlePorFesiBSKP0j6aytnVvshzUOK/FeXtwE1lcINK/pJiwzirvyJptU8m/pIoQdznVzIwuoOJmFZ8kJrWRWx/5n60kXQEmK8ctjtPo38QCHp7MIvniPfpGzN6QBVuN6L7P0HhJUMnxJCyDw26aMHLI43vVkC59JMIZGaQp9Y6y5JHgwY3GSQchT75NXFCn6NhIsiATYj8rIObx2m6NrU20nXA0NkoNvHnK8H6kE85A==";
        /// <summary>
        /// Decrypted with the same GenerateRandom(67, 13) key and used as the key for
        /// EncryptTrialValue in VerifyTrialKey.
        /// </summary>
        private const string TRIAL_KEY_SALT = "GMiWh2s9l+ryN5j5kTM7J5GpbZA7/nCk7P60m5ACGe9HBLgK1ISiF5LwdphSmRsEJ9zCw7XUsTyxFM6F2aIUEEVkU8DaM8r5FVr6fzVVyuiayiViKyKDk2XrbvoLR1UdrdssNXA097HOECZNt10PAJg1zcEv5JLXVknQdNsv1vQ8VyRfGS6TtNJrDLW0F0HH";
        /// <summary>
        /// Passed to DecryptKey with GenerateRandom(46, 12). The result is the key material both
        /// for encrypting product keys in ComputeKeyCode and for verifying signatures in
        /// ValidateKeyCode.
        /// </summary>
        private const string MAPPED_CHAR_DATA = "psUefcG5kb2gTeBvmZgXeWbHkMYNQPb7Bq0KOxyeKJw1GYIhmUh4uiPUE1cmEuX8M7qH9oyCXKE1lsJaAPeuRTwCblvF5VaBPgRdn3vMMhLhjqXTKr5gNNqg1w4ZnQ7ASY32uVaScyE7up/llwspTuk3nmwXoPhCnLUmV0eNTS2ttYfZZ1vMeIQ1vqZbe1r0HXe+yAdw7/D6VPflMy0a2guvJMrsaEX5JOEmHAFAZ4Vp1DUql9CbQ1+L368EKSn8PkJd+bcD10mNMeTTwwIpcO3qZ31CXM6Obp7wSwU9ZVMSjmq7LuqkC4dbrS7adJWwk7SDn4dTZqYpQPblCkQC+ue2IdgKEHgHzqPK4OtOYkOunxcfCIfJccu6n2WC76eihk1NLFCY70D/O2KSD+4fgfSVURTXQSFq4csFgDIDJ7IpTMuVsaW3gmp+pSmoBzPZvHWbu4j2gTfwMrn6gXa+Guv\r\n                                            SGOVMTBjJHTGImidwmDFn7GKmEzhBxF03Zip0LhMIW+wDal6fs2J1Fn69+5A4TUN6kDKiLdzk7EsIlNNMfqQXPXfzC4urYrGecjWF/JcM9Ock5P18wy7jKYWlsNGIU1fqRjADJMEUceFiJijSBFRExpA09lwiwOKnlgIC5hy0HUponKG7amy6Jd84BwDbADEmqpMHBICUbbVKuxgu5Q9MVFiFCcQQt+kTGHXLsEZcN1BibaTFpkEtZznM5cvnR5qTufk0+Fk3bAp1rj4TaHI+AYe2ASbTXeMJ/3Dj4jCD3N2w9lM6hnqWqOdS53vuq0Gj1CUdvy5Qv6C7BxNx6cV5GteQR7Rnn7tALnu7MBWCZHzmYb8ajhtGynUULNcLqcdv2XLzOtGPeO94MWHEK3o0kAm7xD9bEVSHbwr1r7NYFqGsYJ6/bNdqwMpThYcdPzbWiJI+qbWz484oX70QS7ZLED\r\n                                            i5rV8zV5fHfgaVf+zB8sIDhOulwzOOeBP4EX2FY5w8y45kUJsH6rP/hZci9cVz+H78r7tKlPHx5U15vXrJW6RDVxrNs1upnCKWx/7Kj+mwolWaXJszWpGvI0xFCyQ4JkU97vcHTBph0tGiHiBR4AGvssl9hEPEgjwKJQ76ew==";
        /// <summary>
        /// In-memory mirror of the XML: one entry per "p" node, followed by entries for its "m"
        /// submodules. It is null until the first load and again after ResetState.
        /// </summary>
        private static List<ProductLicensingInfo> productLicensingInfos = null;
        /// <summary>
        /// Parsed license document with a single "lic" root; null means the next LoadLicenseInfo
        /// must read or initialise it.
        /// </summary>
        private static XmlDocument licenseInfoDoc = null;
        /// <summary>
        /// Lock guarding loads, merges and resets of the document and the list.
        /// </summary>
        private static object licenseInfoDocSync = new object();
        /// <summary>
        /// Last save-flag value read or written by this process; when the farm's value differs, the
        /// cache is stale and LoadLicenseInfo reloads.
        /// </summary>
        private static string instoreTimeStr = string.Empty;

        #endregion

        #region Public properties

        /// <summary>
        /// Counts every entry after loading, parents and submodules alike.
        /// </summary>
        public static int ProductsCount
        {
            get
            {
                LoadLicenseInfo();
                return productLicensingInfos.Count;
            }
        }
        
        /// <summary>
        /// Counts entries whose Installed flag is set, parents and submodules together.
        /// </summary>
        public static int InstalledProductsCount
        {
            get
            {
                LoadLicenseInfo();
                int installedProductCount = 0;
                foreach (ProductLicensingInfo pli in productLicensingInfos)
                {
                    if (pli.Installed)
                    {
                        installedProductCount++;
                    }
                }
                return installedProductCount;
            }
        }

        #endregion
        
        #region Constructors

        private ClientLicensingTool()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Two passes over the list: the first sizes the array and the second fills it in list
        /// order. An empty catalogue yields an empty array, not null.
        /// </summary>
        public static string[] GetProductNames()
        {
            // Result only master products
            LoadLicenseInfo();
            int productCounter = 0;
            foreach (ProductLicensingInfo pli in productLicensingInfos)
            {
                if (String.IsNullOrEmpty(pli.ParentProductName))
                {
                    productCounter++;
                }
            }
            String[] productNames = new String[productCounter];
            productCounter = 0;
            foreach (ProductLicensingInfo pli in productLicensingInfos)
            {
                if (String.IsNullOrEmpty(pli.ParentProductName))
                {
                    productNames[productCounter] = pli.ProductName;
                    productCounter++;
                }
            }

            return productNames;
        }

        /// <summary>
        /// Matches the parent name case-insensitively by lower-casing both sides; a name with no
        /// submodules returns an empty array.
        /// </summary>
        public static string[] GetSubProductNames(string parentProductName)
        {
            // Result only submodules products
            LoadLicenseInfo();
            int subProductCounter = 0;
            foreach (ProductLicensingInfo pli in productLicensingInfos)
            {
                if (pli.ParentProductName.ToLower() == parentProductName.ToLower())
                {
                    subProductCounter++;
                }
            }
            String[] productNames = new String[subProductCounter];
            subProductCounter = 0;
            foreach (ProductLicensingInfo pli in productLicensingInfos)
            {
                if (pli.ParentProductName.ToLower() == parentProductName.ToLower())
                {
                    productNames[subProductCounter] = pli.ProductName;
                    subProductCounter++;
                }
            }

            return productNames;
        }

        /// <summary>
        /// Returns the first entry whose name matches case-insensitively, or null when none does.
        /// </summary>
        public static ProductLicensingInfo GetProductLicensingInfo(string productName)
        {
            LoadLicenseInfo();
            ProductLicensingInfo pli = null;
            if (productLicensingInfos != null)
            {
                foreach (ProductLicensingInfo p in productLicensingInfos)
                {
                    if (p.ProductName.ToLower() == productName.ToLower())
                    {
                        pli = p;
                        break;
                    }
                }
            }

            // An entry flagged NeedSave is persisted on its first lookup; the flag is cleared
            // before Persist is called.
            if (pli != null && pli.NeedSave)
            {
                pli.NeedSave = false;
                pli.Persist();
            }

            return pli;
        }

        /// <summary>
        /// Installs a new product or reactivates an existing one. For a submodule the parent must
        /// already exist, and the version string must pass IsVersionValid.
        /// </summary>
        public static ProductLicensingInfo CreateProductLicensingInfo(string productName, string parentProductName, string tracingValue, int trialPeriod, string version, ParameterTypes[] parameterTypes)
        {
            LoadLicenseInfo();
            ProductLicensingInfo pli = null;

            bool parentProductInstalled = false;
            if (!String.IsNullOrEmpty(parentProductName))
            {
                if(DoesProductExists(parentProductName))
                {
                    ProductLicensingInfo parentPli = GetProductLicensingInfo(parentProductName);
                    // A parent counts as installed only when it is valid, has a product key
                    // available and has a non-empty license key; this flag is used only when a new
                    // entry is built.
                    parentProductInstalled = (parentPli.Valid && parentPli.ProductKeyAvailable && !String.IsNullOrEmpty(parentPli.LicenseKey));
                }
                else
                {
                    // The missing-parent check runs before the version check, so when both are
                    // wrong this error is the one thrown.
                    throw new ClientLicensingException(ErrorCodes.CanNotInstalledSubmoduleBecauseMajarModuleMissing);
                }
            }

            // Version Validations
            if (!IsVersionValid(version))
            {
                throw new ClientLicensingException(ErrorCodes.InvalidProductVersion);
            }

            // ProductNameInvalid returns false for a known name, so this branch handles a product
            // already in the catalogue. Both sub-branches call ActivateLicense with the same
            // arguments and return the existing entry.
            if (!ProductNameInvalid(productName))
            {
                // Product's reinstall..
                pli = GetProductLicensingInfo(productName);
                if (pli.Installed)
                {
                    // Already Installed Product
                    pli.ActivateLicense(version, tracingValue, trialPeriod, parameterTypes);
                    return pli;
                }
                else
                {
                    // Update
                    pli.ActivateLicense(version, tracingValue, trialPeriod, parameterTypes);
                    return pli;
                }
            }
            else
            {
                // New Install Operation
                pli = new ProductLicensingInfo(0, parentProductInstalled, productName, parentProductName, tracingValue, trialPeriod, String.Empty, version, DateTime.Now, DateTime.Now);
                if (parameterTypes != null)
                {
                    foreach (ParameterTypes pt in parameterTypes)
                    {
                        pli.AddParameter(pt);
                    }
                }
                // The list Add must come after the merge. MergeProductNode chooses between adding
                // and updating by looking the name up in this list, so adding first would send the
                // new node down the update path, which throws because no stored node matches.
                MergeProductNode(pli.ToXml());
                productLicensingInfos.Add(pli);
                return pli;
            }
        }

        /// <summary>
        /// Throws ProductNameIsInvalid for an unknown name; otherwise the entry's own Uninstall
        /// does the work.
        /// </summary>
        public static void UninstallProduct(string productName)
        {
            LoadLicenseInfo();
            if (DoesProductExists(productName))
            {
                ProductLicensingInfo pli = GetProductLicensingInfo(productName);
                pli.Uninstall();

            }
            else
            {
                throw new ClientLicensingException(ErrorCodes.ProductNameIsInvalid);
            }
        }

        /// <summary>
        /// Any exception, including load and checksum failures, is swallowed and reported as false,
        /// and an unknown product also gives false.
        /// </summary>
        public static bool IsValid(string productName)
        {
            bool result = false;

            try
            {
                LoadLicenseInfo();
                ProductLicensingInfo pli = GetProductLicensingInfo(productName);
                if (pli != null)
                {
                    result = pli.Valid;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Same pattern as IsValid: unknown products and every failure give false.
        /// </summary>
        public static bool IsDeveloperVersion(string productName)
        {
            bool result = false;

            try
            {
                LoadLicenseInfo();
                ProductLicensingInfo pli = GetProductLicensingInfo(productName);
                if (pli != null)
                {
                    result = pli.IsDeveloperVersion;
                }
            }
            catch
            {
            }

            return result;
        }
        
        /// <summary>
        /// True when some entry's name matches case-insensitively.
        /// </summary>
        public static bool DoesProductExists(string productName)
        {
            LoadLicenseInfo();
            return (ProductNameInvalid(productName) == false);
        }

        #endregion

        #region Internal Methods
        
        /// <summary>
        /// Encrypts the product key, then writes each ciphertext character as its two-digit index
        /// in the mapped table. A dash follows the first pair, then every tenth pair after it. For
        /// characters at indices 5, 12 and 7, the loop emits "05", a dash (i is 0 and more follow),
        /// then "12" and "07", giving "05-1207". An empty table yields an empty string.
        /// </summary>
        internal static string ComputeKeyCode(string productKey)
        {
            string challenge = string.Empty;
            StringBuilder sb = new StringBuilder();

            // Same key material that ValidateKeyCode later uses to verify the signature.
            string br = LicenseCrypto.EncryptKey(productKey, LicenseCrypto.DecryptKey(MAPPED_CHAR_DATA, GenerateRandom(46, 12)));

            char[] CARRAY = br.ToCharArray();
            int[] IARRAY = new int[CARRAY.Length];

            string MC = LicenseCrypto.DecryptConstant(MAPPED_CHARS, GenerateRandom(67, 13));
            if (!string.IsNullOrEmpty(MC))
            {
                String[] ARR = MC.Split(',');
                for (int i = 0; i < IARRAY.Length; i++)
                {
                    // GetIndex throws BadIndex for any ciphertext character with no table entry
                    // starting with it.
                    IARRAY[i] = GetIndex(CARRAY[i], ARR);
                }

                for (int i = 0; i < IARRAY.Length; i++)
                {
                    // Indices below 10 are zero-padded so every index takes two digits; the
                    // decoders read fixed two-character pairs, so indices must stay below 100.
                    if (IARRAY[i] < 10)
                        sb.Append(string.Format("0{0}", IARRAY[i]));
                    else
                        sb.Append(IARRAY[i]);
                    if ((i % 10 == 0) && (i + 1 < IARRAY.Length))
                        sb.Append("-");
                }
                challenge = sb.ToString();
            }
            return challenge;
        }
        
        /// <summary>
        /// Reverses ComputeKeyCode's encoding of br and checks the result as a signature over
        /// productKey. Licensing exceptions pass through unchanged; any other failure, such as a
        /// non-numeric pair or an index past the table, is wrapped as
        /// ConvertXmlToLicenseOperationFailed.
        /// </summary>
        internal static bool ValidateKeyCode(string productKey, string br)
        {
            bool result;

            try
            {
                result = false;

                String BR = br.Replace("-", string.Empty);

                // After dashes are removed, the code must be whole pairs: "05-1207" becomes
                // "051207", three pairs, while an odd length fails with CharsCountIsBad.
                if (BR.Length % 2 != 0)
                {
                    throw new ClientLicensingException(ErrorCodes.CharsCountIsBad);
                }
                String[] BA = new String[BR.Length / 2];
                
                for (int i = 0; i < BR.Length; i = i + 2)
                {
                    BA[i / 2] = BR.Substring(i, 2);
                }

                String ARRSENT = LicenseCrypto.DecryptConstant(MAPPED_CHARS, GenerateRandom(67, 13));
                String[] ARRAY = ARRSENT.Split(',');
                StringBuilder SB = new StringBuilder();
                foreach (String S in BA)
                {
                    SB.Append(GetChar(S, ARRAY));
                }

                String temp = productKey.Replace("^!$", string.Empty);
                temp = productKey.Replace("#%&", string.Empty);
                temp = temp.Replace(":;", string.Empty);

                // The signature check uses the same DecryptKey result as ComputeKeyCode, so the
                // two must stay in step.
                result = LicenseCrypto.VerifySignature(SB.ToString(), temp, LicenseCrypto.DecryptKey(MAPPED_CHAR_DATA, GenerateRandom(46, 12)));
            }
            catch (ClientLicensingException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(ErrorCodes.ConvertXmlToLicenseOperationFailed, String.Empty, ex);
            }

            return result;
        }

        /// <summary>
        /// Same pair decoding as ValidateKeyCode, but the recovered text is decrypted with a
        /// GenerateRandom(44, 11) key rather than verified. Parse and decryption exceptions are not
        /// wrapped here.
        /// </summary>
        internal static string DecodeKeyCode(string ts)
        {
            string result = string.Empty;

            String TS = ts.Replace("-", string.Empty);

            if (TS.Length % 2 != 0)
            {
                throw new ClientLicensingException(ErrorCodes.CharsCountIsBad);
            }
            String[] TSARR = new String[TS.Length / 2];
            for (int i = 0; i < TS.Length; i = i + 2)
            {
                TSARR[i / 2] = TS.Substring(i, 2);
            }

            string ARRSENT = LicenseCrypto.DecryptConstant(MAPPED_CHARS, GenerateRandom(67, 13));
            String[] ARRAY = ARRSENT.Split(',');
            StringBuilder SB = new StringBuilder();
            foreach (String S in TSARR)
            {
                SB.Append(GetChar(S, ARRAY));
            }

            result = LicenseCrypto.DecryptChallenge(SB.ToString(), GenerateRandom(44, 11));

            return result;
        }
        
        /// <summary>
        /// Recomputes the trial key from the product and account names and compares it with
        /// trialKey exactly, letter case included.
        /// </summary>
        public static bool VerifyTrialKey(string productName, string accountName, string trialKey)
        {
            bool result = false;
            String tobjStr1 = productName + accountName;
            // Truncation happens before lower-casing, so only the first 50 characters of the
            // joined names affect the key.
            if (tobjStr1.Length > 50)
            {
                tobjStr1 = tobjStr1.Substring(0, 50);
            }
            tobjStr1 = tobjStr1.ToLower();

            string tobjStr2 = LicenseCrypto.DecryptConstant(TRIAL_KEY_SALT, GenerateRandom(67, 13));
            tobjStr1 = LicenseCrypto.EncryptTrialValue(tobjStr1, tobjStr2);
            // Takes 12 characters from index 6, so the encrypted text must be at least 18
            // characters or Substring throws. Inserting a dash at 6 gives a 13-character key
            // shaped "xxxxxx-xxxxxx".
            tobjStr1 = tobjStr1.Substring(6, 12);
            tobjStr1 = tobjStr1.Insert(6, "-");
            result = (tobjStr1 == trialKey);
            return result;
        }
        
        /// <summary>
        /// Parse int format string.
        /// Only allow 5 charecters to prevent server overflows
        /// </summary>
        internal static int ParseSmallInt(string tobjStr1)
        {
            if (tobjStr1.Length > 5)
            {
                throw new ClientLicensingException(ErrorCodes.BadFormat);
            }
            int result = 0;
            // Leading zeros are stripped first, so "00042" parses as 42, while "00000" or an empty
            // string gives 0 without calling int.Parse; other non-numeric text makes int.Parse
            // throw FormatException.
            tobjStr1 = tobjStr1.TrimStart(new char[]{'0'});
            if (!string.IsNullOrEmpty(tobjStr1))
            {
                result = int.Parse(tobjStr1);
            }
            return result;
        }
        
        #endregion

        #region Private methods

        /// <summary>
        /// Linear search comparing c with the first character of each table entry; returns the
        /// first match's position or throws BadIndex.
        /// </summary>
        private static int GetIndex(char c, string[] IARR)
        {
            int result = -1;
            for (int i = 0; i < IARR.Length; i++)
            {
                if (c == IARR[i][0])
                {
                    result = i;
                    break;
                }
            }
            if (result == -1)
            {
                throw new ClientLicensingException(ErrorCodes.BadIndex);
            }
            return result;
        }

        /// <summary>
        /// Parses a two-character pair as a number and returns the whole table entry at that
        /// position. A negative pair such as "-1" throws InvalidNumber, and a value past the
        /// table's end throws IndexOutOfRangeException.
        /// </summary>
        private static string GetChar(String S, string[] ARR)
        {
            int NUM = -1;

            NUM = int.Parse(S);
            if (NUM > -1)
            {
                return ARR[NUM];
            }
            throw new ClientLicensingException(ErrorCodes.InvalidNumber);
        }

        /// <summary>
        /// True when no entry matches the name case-insensitively, the opposite sense of
        /// DoesProductExists; the list must already be loaded.
        /// </summary>
        private static bool ProductNameInvalid(string productName)
        {
            bool result = true;
            foreach (ProductLicensingInfo product in productLicensingInfos)
            {
                if (product.ProductName.ToLower() == productName.ToLower())
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Deterministic: the same arguments always give the same string, which is why matching
        /// encrypt and decrypt calls pass the same pair. Character r is 30 plus (321·s2·r/3) mod
        /// 256, using integer division, so count 3 with s2 1 gives codes 30, 137 and 244. A count
        /// below 1 yields one character, and an s2 of 0 or less is treated as 1.
        /// </summary>
        private static string GenerateRandom(int count, int s2)
        {
            char[] ascii;
            if (count >= 1)
            {
                ascii = new char[count];
            }
            else
            {
                ascii = new char[1];
            }
            if (s2 <= 0)
            {
                s2 = 1;
            }
            int r;
            for (r = 0; r < ascii.Length; r++)
            {
                ascii[r] = (char)(30 + (321 * s2 * r / 3) % 256);
            }
            StringBuilder generated = new StringBuilder();
            return generated.Append(ascii).ToString();
        }

        /// <summary>
        /// Rebuilds the list from scratch: each "p" under "lic" becomes an entry, followed by
        /// entries for its "m" children. A submodule's parent-installed flag needs the parent
        /// valid, with a key available and a license that VerifyLicense accepts. Any failure resets
        /// shared state, and non-licensing exceptions are wrapped as
        /// ConvertXmlToProductInfoOperationFailed.
        /// </summary>
        private static void ConstructProductLicensingInfos()
        {
            productLicensingInfos = new List<ProductLicensingInfo>();

            try
            {
                XmlNode fp = licenseInfoDoc.SelectSingleNode("lic");
                XmlNodeList pp = fp.SelectNodes("p");
                foreach (XmlNode pn in pp)
                {
                    ProductLicensingInfo pli = new ProductLicensingInfo(true, pn);
                    productLicensingInfos.Add(pli);
                    // Add Submodules
                    XmlNodeList spp = pn.SelectNodes("m");
                    foreach (XmlNode spn in spp)
                    {
                        // Product Parent node is installed !
                        bool parentInstalled = (pli.Valid && pli.ProductKeyAvailable && pli.VerifyLicense());
                        ProductLicensingInfo spli = new ProductLicensingInfo(parentInstalled, spn);
                        productLicensingInfos.Add(spli);
                    }
                }
            }
            catch (ClientLicensingException ex)
            {
                ResetState();
                throw ex;
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.ConvertXmlToProductInfoOperationFailed, String.Empty, ex);
            }
        }
        /// <summary>
        /// Clears the list, the document and the remembered save flag under the lock, so the next
        /// LoadLicenseInfo reads the farm again instead of the cache.
        /// </summary>
        internal static void ResetState()
        {
            lock (licenseInfoDocSync)
            {
                if (productLicensingInfos != null)
                {
                    productLicensingInfos.Clear();
                }
                productLicensingInfos = null;

                if (licenseInfoDoc != null)
                {
                    licenseInfoDoc.RemoveAll();
                }
                licenseInfoDoc = null;

                instoreTimeStr = String.Empty;
            }
        }
        /// <summary>
        /// Builds a document holding only an empty "lic" root; nothing reaches the farm until a
        /// merge stores it.
        /// </summary>
        private static void InitLicenseInfoXml()
        {
            licenseInfoDoc = new XmlDocument();

            XmlNode lnode = licenseInfoDoc.CreateElement("lic");
            licenseInfoDoc.AppendChild(lnode);
        }

        /// <summary>
        /// Adds xnode to the cached document, or updates the stored node when its "n" attribute
        /// names a known product, then re-encrypts and stores the whole document. A null node
        /// changes nothing. On any failure shared state is reset, so the next call reloads the
        /// stored copy.
        /// </summary>
        internal static void MergeProductNode(XmlNode xnode)
        {
            LoadLicenseInfo();

            try
            {
                lock (licenseInfoDocSync)
                {
                    if (xnode != null)
                    {
                        XmlNode lnode = licenseInfoDoc.SelectSingleNode("lic");
                        // ImportNode deep-copies the node into this document so it can be
                        // appended; the caller's node is left as it was.
                        XmlNode cnode = licenseInfoDoc.ImportNode(xnode, true);
                        string productName = cnode.Attributes["n"].Value;
                        if (ProductNameInvalid(productName))
                        {
                            // New parent product
                            AddNewParentOrSubmoduleNodeToLicenseXml(lnode, cnode);
                        }
                        else
                        {
                            // Exist package
                            UpdateExistNodeToLicenseXml(lnode, cnode);
                            // Only the existing-product path refreshes list entries here; new
                            // products are added to the list by the caller after this returns.
                            UpdateExistProductKeysInLicenseInfos(cnode);
                        }
                        
                        StoreLicenseInfoXml();
                    }
                }
            }
            catch (ClientLicensingException ex)
            {
                ResetState();
                throw ex;
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.UpdateProductInformationOperationError, String.Empty, ex);
            }
        }

        /// <summary>
        /// An "m" node is appended under the "p" whose "n" equals the node's "n2" attribute, and a
        /// missing parent throws. A "p" node goes directly under the root. Nodes with any other
        /// name are not added.
        /// </summary>
        private static void AddNewParentOrSubmoduleNodeToLicenseXml(XmlNode lnode, XmlNode cnode)
        {
            if (cnode.Name == "m")
            {
                // One submodule node...
                string parentProductName = cnode.Attributes["n2"].Value;
                XmlNode spnode = lnode.SelectSingleNode(String.Format("p[@n='{0}']", parentProductName));
                if (spnode != null)
                {
                    spnode.AppendChild(cnode);
                }
                else
                {
                    throw new ClientLicensingException(ErrorCodes.CanNotInstalledSubmoduleBecauseMajarModuleMissing, parentProductName);
                }
            }
            else if (cnode.Name == "p")
            {
                // One parent node...
                lnode.AppendChild(cnode);
            }
        }

        /// <summary>
        /// Copies licensing attributes, key text, parameters and license attributes from the
        /// incoming node onto the stored node of the same name, keeping the stored node and any
        /// children not named here. An unknown stored node throws
        /// UnknownProductCanNotCombinedWithMajorModule, and a submodule whose parent is absent
        /// throws UnknownSubmoduleCantLoad. The incoming node must carry every attribute and child
        /// read here, or a NullReferenceException reaches the caller's wrapper.
        /// </summary>
        private static void UpdateExistNodeToLicenseXml(XmlNode lnode, XmlNode cnode)
        {
            if (cnode.Name == "m")
            {
                // One submodule node...
                string parentProductName = cnode.Attributes["n2"].Value;
                XmlNode spnode = lnode.SelectSingleNode(String.Format("p[@n='{0}']", parentProductName));
                if (spnode != null)
                {
                    // Modified old submodule
                    XmlNode spSpnode = spnode.SelectSingleNode(String.Format("m[@n='{0}']", cnode.Attributes["n"].Value));
                    if (spSpnode != null)
                    {
                        // * Attribute
                        // Load product info to memory (not saving the file).
                        spSpnode.Attributes["buy"].Value = cnode.Attributes["buy"].Value;
                        spSpnode.Attributes["v"].Value = cnode.Attributes["v"].Value;
                        spSpnode.Attributes["i"].Value = cnode.Attributes["i"].Value;
                        spSpnode.Attributes["tp"].Value = cnode.Attributes["tp"].Value;
                        spSpnode.Attributes["d1"].Value = cnode.Attributes["d1"].Value;
                        spSpnode.Attributes["d2"].Value = cnode.Attributes["d2"].Value;
                        // Stored nodes may lack calsobj, so it is created before being set.
                        XmlAttribute a = spSpnode.Attributes["calsobj"];
                        if (a == null)
                        {
                            a = spSpnode.OwnerDocument.CreateAttribute("calsobj");
                            spSpnode.Attributes.Append(a);
                        }
                        a.InnerText = cnode.Attributes["calsobj"].InnerText;

                        // * Product key node
                        spSpnode.SelectSingleNode("l").InnerText = cnode.SelectSingleNode("l").InnerText;

                        // * Update parameters...
                        AddOrUpdateParameterNodes(spSpnode.SelectSingleNode("par"), cnode);

                        // * licenseattributes
                        XmlNode oldLicenseAttributesNode = spSpnode.SelectSingleNode("licenseattributes");
                        if (oldLicenseAttributesNode != null)
                        {
                            XmlNode newLicenseAttributesNode = cnode.SelectSingleNode("licenseattributes");
                            oldLicenseAttributesNode.SelectSingleNode("ltype").InnerText = newLicenseAttributesNode.SelectSingleNode("ltype").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("ltypequant").InnerText = newLicenseAttributesNode.SelectSingleNode("ltypequant").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("ltypequantless").InnerText = newLicenseAttributesNode.SelectSingleNode("ltypequantless").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("ltypequantmore").InnerText = newLicenseAttributesNode.SelectSingleNode("ltypequantmore").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("cals").InnerText = newLicenseAttributesNode.SelectSingleNode("cals").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("fews").InnerText = newLicenseAttributesNode.SelectSingleNode("fews").InnerText;
                            oldLicenseAttributesNode.SelectSingleNode("vt").InnerText = newLicenseAttributesNode.SelectSingleNode("vt").InnerText;
                            // Likewise, orderid is created inside licenseattributes when it is
                            // absent.
                            XmlNode onode = oldLicenseAttributesNode.SelectSingleNode("orderid");
                            if (onode == null)
                            {
                                onode = oldLicenseAttributesNode.OwnerDocument.CreateElement("orderid");
                                oldLicenseAttributesNode.AppendChild(onode);
                            }
                            onode.InnerText = newLicenseAttributesNode.SelectSingleNode("orderid").InnerText;
                        }
                        else
                        {
                            spSpnode.AppendChild(cnode);
                        }
                    }
                    else
                    {
                        throw new ClientLicensingException(ErrorCodes.UnknownProductCanNotCombinedWithMajorModule, cnode.Attributes["n"].Value);
                    }
                }
                else
                {
                    throw new ClientLicensingException(ErrorCodes.UnknownSubmoduleCantLoad, cnode.Attributes["n2"].Value);
                }
            }
            else if (cnode.Name == "p")
            {
                // parent node..
                XmlNode spnode = lnode.SelectSingleNode(String.Format("p[@n='{0}']", cnode.Attributes["n"].Value));
                if (spnode != null)
                {
                    // * Attribute
                    // Load product info to memory (not saving the file).
                    spnode.Attributes["buy"].Value = cnode.Attributes["buy"].Value;
                    spnode.Attributes["v"].Value = cnode.Attributes["v"].Value;
                    spnode.Attributes["i"].Value = cnode.Attributes["i"].Value;
                    spnode.Attributes["tp"].Value = cnode.Attributes["tp"].Value;
                    spnode.Attributes["d1"].Value = cnode.Attributes["d1"].Value;
                    spnode.Attributes["d2"].Value = cnode.Attributes["d2"].Value;
                    XmlAttribute a = spnode.Attributes["calsobj"];
                    if (a == null)
                    {
                        a = spnode.OwnerDocument.CreateAttribute("calsobj");
                        spnode.Attributes.Append(a);
                    }
                    a.InnerText = cnode.Attributes["calsobj"].InnerText;

                    // * Product key node
                    spnode.SelectSingleNode("l").InnerText = cnode.SelectSingleNode("l").InnerText;

                    // * Update parameters...
                    AddOrUpdateParameterNodes(spnode.SelectSingleNode("par"), cnode);

                    // * licenseattributes
                    XmlNode oldLicenseAttributesNode = spnode.SelectSingleNode("licenseattributes");
                    // If the stored parent has no licenseattributes, the incoming element is moved
                    // in whole.
                    XmlNode updateLicenseAttributesNode = cnode.SelectSingleNode("licenseattributes");
                    if (oldLicenseAttributesNode != null)
                    {
                        oldLicenseAttributesNode.SelectSingleNode("ltype").InnerText = updateLicenseAttributesNode.SelectSingleNode("ltype").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("ltypequant").InnerText = updateLicenseAttributesNode.SelectSingleNode("ltypequant").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("ltypequantless").InnerText = updateLicenseAttributesNode.SelectSingleNode("ltypequantless").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("ltypequantmore").InnerText = updateLicenseAttributesNode.SelectSingleNode("ltypequantmore").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("cals").InnerText = updateLicenseAttributesNode.SelectSingleNode("cals").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("fews").InnerText = updateLicenseAttributesNode.SelectSingleNode("fews").InnerText;
                        oldLicenseAttributesNode.SelectSingleNode("vt").InnerText = updateLicenseAttributesNode.SelectSingleNode("vt").InnerText;
                        XmlNode onode = oldLicenseAttributesNode.SelectSingleNode("orderid");
                        if (onode == null)
                        {
                            onode = oldLicenseAttributesNode.OwnerDocument.CreateElement("orderid");
                            oldLicenseAttributesNode.AppendChild(onode);
                        }
                        onode.InnerText = updateLicenseAttributesNode.SelectSingleNode("orderid").InnerText;
                    }
                    else
                    {
                        spnode.AppendChild(updateLicenseAttributesNode);
                    }

                }
                else
                {
                    throw new ClientLicensingException(ErrorCodes.UnknownProductCanNotCombinedWithMajorModule, cnode.Attributes["n"].Value);
                }
            }
        }

        /// <summary>
        /// When the incoming node has no "par", stored parameters are left as they are. With equal
        /// child counts, only each "t" attribute is copied position by position, so both lists must
        /// be in the same order. With different counts, stored children are replaced by clones of
        /// the incoming ones, and RemoveAll also drops attributes on the stored "par" element.
        /// </summary>
        private static void AddOrUpdateParameterNodes(XmlNode xmlNode, XmlNode updateNode)
        {
            XmlNode parameterNode = updateNode.SelectSingleNode("par");
            if (parameterNode != null)
            {
                if (xmlNode.ChildNodes.Count == parameterNode.ChildNodes.Count)
                {
                    for (int i = 0; i < parameterNode.ChildNodes.Count; i++)
                    {
                        xmlNode.ChildNodes[i].Attributes["t"].Value = parameterNode.ChildNodes[i].Attributes["t"].Value;
                    }
                }
                else
                {
                    xmlNode.RemoveAll();
                    for (int i = 0; i < parameterNode.ChildNodes.Count; i++)
                    {
                        xmlNode.AppendChild(parameterNode.ChildNodes[i].Clone());
                    }
                }
            }
        }

        /// <summary>
        /// After a parent node changes, recomputes its installed state and pushes it to every list
        /// entry naming it as parent; submodule updates change nothing here. Names are compared
        /// case-sensitively here, unlike the lookups elsewhere.
        /// </summary>
        private static void UpdateExistProductKeysInLicenseInfos(XmlNode cnode)
        {
            if (cnode.Name == "p")
            {
                // find main module
                ProductLicensingInfo pli = null;
                for (int c1 = 0; c1 < productLicensingInfos.Count; c1++)
                {
                    if (productLicensingInfos[c1].ProductName == cnode.Attributes["n"].Value)
                    {
                        pli = productLicensingInfos[c1];
                        break;
                    }
                }
                if (pli != null)
                {
                    bool parentInstalled = (pli.Valid && pli.ProductKeyAvailable && pli.VerifyLicense());
                    for (int c1 = 0; c1 < productLicensingInfos.Count; c1++)
                    {
                        if (productLicensingInfos[c1].ParentProductName == pli.ProductName)
                        {
                            productLicensingInfos[c1].SetParentKeyAvailable(parentInstalled);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folds "p" elements nested inside a top-level "p" into their host. The one with the
        /// latest d2 date supplies i, v, buy, tp, tv, the l text and licenseattributes, and then
        /// all nested "p" elements are removed. Returns true when any host changed, which tells
        /// LoadLicenseInfo to store the result.
        /// </summary>
        private static bool UpdateEqualProducts()
        {
            bool modifiedDocument = false;
            if (licenseInfoDoc != null)
            {
                XmlNode lnode = licenseInfoDoc.SelectSingleNode("lic");
                XmlNodeList pnodes = lnode.SelectNodes("p");
                for (int c = 0; c < pnodes.Count; c++)
                {
                    XmlNodeList snodes = pnodes[c].SelectNodes("p");
                    if (snodes.Count > 0)
                    {
                        // Only submodules...
                        modifiedDocument = true;
                        DateTime maxBuy = DateTime.Parse(pnodes[c].Attributes["d2"].Value, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
                        string mi = pnodes[c].Attributes["i"].Value;
                        string mver = pnodes[c].Attributes["v"].Value;
                        string mbuy = pnodes[c].Attributes["buy"].Value;
                        string mtp = pnodes[c].Attributes["tp"].Value;
                        string mtv = pnodes[c].Attributes["tv"].Value;
                        string ml = pnodes[c].SelectSingleNode("l").InnerText;
                        XmlNode lanode = pnodes[c].SelectSingleNode("licenseattributes");

                        foreach (XmlNode snode in snodes)
                        {
                            DateTime tempMaxBuy = DateTime.Parse(snode.Attributes["d2"].Value, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
                            // With ">=" a nested node dated the same as the current best replaces
                            // it: on a tie the later nested node wins, and one matching the host's
                            // own date overrides the host.
                            if (tempMaxBuy >= maxBuy)
                            {
                                maxBuy = tempMaxBuy;
                                mi = snode.Attributes["i"].Value;
                                mver = snode.Attributes["v"].Value;
                                mbuy = snode.Attributes["buy"].Value;
                                mtp = snode.Attributes["tp"].Value;
                                mtv = snode.Attributes["tv"].Value;
                                ml = snode.SelectSingleNode("l").InnerText;
                                lanode = snode.SelectSingleNode("licenseattributes");
                            }
                        }
                        // Dates are parsed and written with the invariant culture, so the stored
                        // text does not depend on the server's locale.
                        pnodes[c].Attributes["d2"].Value = maxBuy.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
                        pnodes[c].Attributes["i"].Value = mi;
                        pnodes[c].Attributes["v"].Value = mver;
                        pnodes[c].Attributes["buy"].Value = mbuy;
                        pnodes[c].Attributes["tp"].Value = mtp;
                        pnodes[c].Attributes["tv"].Value = mtv;
                        pnodes[c].SelectSingleNode("l").InnerText = ml;

                        XmlNode eml = pnodes[c].SelectSingleNode("licenseattributes");
                        if (eml != null)
                        {
                            if (lanode != null)
                            {
                                // lanode belongs to a nested node; ReplaceChild and AppendChild
                                // move it into the host before its old owner is removed below.
                                pnodes[c].ReplaceChild(lanode, eml);
                            }
                        }
                        else
                        {
                            if (lanode != null)
                            {
                                pnodes[c].AppendChild(lanode);
                            }
                        }
                        for (int g = snodes.Count - 1; g >= 0; g--)
                        {
                            pnodes[c].RemoveChild(snodes[g]);
                        }
                    }
                }
            }
            return modifiedDocument;
        }

        /// <summary>
        /// Reads the farm save flag on every call and returns at once if it matches the last value
        /// seen and a document is cached. Otherwise, under the lock, it decrypts the stored
        /// document and compares its checksum with the decrypted stored checksum. It then parses
        /// the XML, folds nested products and rebuilds the list. With no stored property, it starts
        /// an empty catalogue.
        /// </summary>
        private static void LoadLicenseInfo()
        {
            bool saveDocument = false;

            string instoreSaveFlagName = LicenseCrypto.DecryptConstant(AES_INIT_VECT, GenerateRandom(24, 8));
            string instoreSaveFlagNameVal = ReadPropertyOfLocalFarm(instoreSaveFlagName);
            // A store from this process sets instoreTimeStr to the value it writes, so only saves
            // made elsewhere, or a prior reset, lead to a reload here.
            if (instoreTimeStr != instoreSaveFlagNameVal)
            {
                // Reload documents
                instoreTimeStr = instoreSaveFlagNameVal;
            }
            else
            {
                if (licenseInfoDoc != null)
                {
                    return;
                }
            }

            string licenseInfoXmlEnc = String.Empty;
            string licenseInfoXml = String.Empty;
            string licenseInfoXmlEncPropName = LicenseCrypto.DecryptConstant(ENC_SALT, GenerateRandom(24, 5));
            string saltPropertyName = LicenseCrypto.DecryptConstant(MAPPED_CHARS_SALT, GenerateRandom(24, 8));
            
            lock (licenseInfoDocSync)
            {
                if (ProperyIsExistInLocalFarm(licenseInfoXmlEncPropName))
                {
                    licenseInfoXmlEnc = ReadPropertyOfLocalFarm(licenseInfoXmlEncPropName);
                    if (!String.IsNullOrEmpty(licenseInfoXmlEnc))
                    {
                        licenseInfoXml = Decrypt(licenseInfoXmlEnc);
                    }
                    else
                    {
                        // A property that exists but is empty is not treated as a new catalogue;
                        // it fails with LicenseCanNotProtected after a reset.
                        ResetState();
                        throw new ClientLicensingException(ErrorCodes.LicenseCanNotProtected);
                    }

                    try
                    {
                        string saltCalculated = ReadPropertyOfLocalFarm(saltPropertyName);
                        string sumOfSaltCalculated = DecryptChecksum(saltCalculated);
                        // The checksum text must match exactly; decrypted XML whose length or any
                        // block sum differs fails with ProductKeyCanNotProtected.
                        if (sumOfSaltCalculated == ComputeChecksum(licenseInfoXml))
                        {
                            if (!String.IsNullOrEmpty(licenseInfoXml))
                            {
                                licenseInfoDoc = new XmlDocument();
                                // A null XmlResolver keeps LoadXml from resolving external
                                // references.
                                licenseInfoDoc.XmlResolver = null;
                                licenseInfoDoc.LoadXml(licenseInfoXml);
                                // Folding happens before the list is built so entries reflect the
                                // folded XML; the store it calls for waits until the lock is
                                // released.
                                saveDocument = UpdateEqualProducts();
                                ConstructProductLicensingInfos(); // Re-Construct productLicensingInfos
                            }
                        }
                        else
                        {
                            ResetState();
                            throw new ClientLicensingException(ErrorCodes.ProductKeyCanNotProtected);
                        }
                    }
                    catch (ClientLicensingException)
                    {
                        ResetState();
                        throw;
                    }
                    catch (Exception ex)
                    {
                        ResetState();
                        throw new ClientLicensingException(ErrorCodes.LicenseCanNotProtected, String.Empty, ex);
                    }
                }
                else
                {
                    // Init license information...
                    InitLicenseInfoXml();
                    ConstructProductLicensingInfos(); // Construct productLicensingInfos
                }
            }

            if (saveDocument == true)
            {
                StoreLicenseInfoXml();
            }
        }
        
        /// <summary>
        /// Writes the document, its checksum and a new save flag in one farm update. The checksum
        /// is taken over the plain XML, and the two values are encrypted with different keys that
        /// match Decrypt and DecryptChecksum in LoadLicenseInfo.
        /// </summary>
        private static void StoreLicenseInfoXml()
        {
            try
            {
                if (licenseInfoDoc != null)
                {
                    string licenseInfoXmlEncPropName = LicenseCrypto.DecryptConstant(ENC_SALT, GenerateRandom(24, 5));
                    string licenseInfoXmlEncSaveFlagName = LicenseCrypto.DecryptConstant(AES_INIT_VECT, GenerateRandom(24, 8));
                    string saltPropertyName = LicenseCrypto.DecryptConstant(MAPPED_CHARS_SALT, GenerateRandom(24, 8));
                    string licenseInfoXml = licenseInfoDoc.InnerXml;
                    string licenseInfoPropCRC = ComputeChecksum(licenseInfoXml);
                    string saltPropertyCalculated = EncryptChecksum(licenseInfoPropCRC);
                    string licenseInfoXmlActiveStore = Encrypt(licenseInfoXml);

                    PersistToLocalFarm(licenseInfoXmlEncPropName, licenseInfoXmlActiveStore, saltPropertyName,
                        saltPropertyCalculated, licenseInfoXmlEncSaveFlagName);
                }
            }
            catch (ClientLicensingException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(ErrorCodes.ProductKeyCanNotDeProtected, String.Empty, ex);
            }
        }

        /// <summary>
        /// Returns an empty string when the property is absent and null when its value isn't a
        /// string. Farm access failures reset state and become LicenseCanNotProtected.
        /// </summary>
        private static string ReadPropertyOfLocalFarm(string propertyName)
        {
            string result = string.Empty;
            try
            {
                SPFarm localFarm = SPFarm.Local;
                if (localFarm.Properties.Contains(propertyName))
                {
                    result = localFarm.Properties[propertyName] as String;
                }
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.LicenseCanNotProtected, String.Empty, ex);
            }

            return result;
        }

        /// <summary>
        /// Any failure in the farm write resets state and is rethrown as
        /// ProductKeyCanNotDeProtected.
        /// </summary>
        private static void PersistToLocalFarm(string os1, string o1, string os2, string o2, string saveFlag)
        {
            try
            {
                StoreToLocalFarm(os1, o1, os2, o2, saveFlag);
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.ProductKeyCanNotDeProtected, String.Empty, ex);
            }
        }

        private static void StoreToLocalFarm(string os1, string o1, string os2, string o2, string saveFlag)
        {
            Microsoft.SharePoint.Administration.SPFarm t1 = SPFarm.Local;
           
            // Missing keys are added first so the indexer assignments below have entries to
            // overwrite.
            if (!t1.Properties.Contains(os1))
            {
                t1.Properties.Add(os1, String.Empty);
            }
            if (!t1.Properties.Contains(os2))
            {
                t1.Properties.Add(os2, String.Empty);
            }
            if (!t1.Properties.Contains(saveFlag))
            {
                t1.Properties.Add(saveFlag, String.Empty);
            }
            // The save flag is the current UTC file-time tick count, so each store publishes a new
            // value. It is assigned to instoreTimeStr before the farm is updated, so this process
            // will not reload its own write.
            instoreTimeStr = DateTime.Now.ToFileTimeUtc().ToString();
            t1.Properties[os1] = o1;
            t1.Properties[os2] = o2;
            t1.Properties[saveFlag] = instoreTimeStr;
            // Inside a web request the current site is set to allow unsafe updates before the farm
            // object is saved; outside a request context this step is skipped.
            SPContext thisContext = SPContext.Current;
            if(thisContext != null)
            {
                SPWeb page = thisContext.Web;
                if (page != null)
                {
                    page.AllowUnsafeUpdates = true;
                }
            }
            t1.Update(true);
        }

        /// <summary>
        /// Must use the same GenerateRandom(32, 18) key as Decrypt.
        /// </summary>
        private static string Encrypt(string toEncrypt)
        {
            string encryptedString = string.Empty;
            encryptedString = LicenseCrypto.EncryptText(toEncrypt, GenerateRandom(32, 18));
            
            return encryptedString;
        }

        /// <summary>
        /// Must use the same GenerateRandom(23, 13) key as DecryptChecksum.
        /// </summary>
        private static string EncryptChecksum(string val)
        {
            string result = string.Empty;
            result = LicenseCrypto.EncryptText(val, GenerateRandom(23, 13));

            return result;
        }

        private static string DecryptChecksum(string val)
        {
            string result = string.Empty;
            result = LicenseCrypto.DecryptText(val, GenerateRandom(23, 13));

            return result;
        }

        private static string Decrypt(string toDecrypt)
        {
            string decryptedString = string.Empty;
            decryptedString = LicenseCrypto.DecryptText(toDecrypt, GenerateRandom(32, 18));

            return decryptedString;
        }
        
        /// <summary>
        /// Farm access failures reset state and surface as LicenseCanNotProtected.
        /// </summary>
        private static bool ProperyIsExistInLocalFarm(string propertyName)
        {
            bool result = false;
            try
            {
                 SPFarm localFarm = SPFarm.Local;
                 result = localFarm.Properties.Contains(propertyName);
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.LicenseCanNotProtected, String.Empty, ex);
            }

            return result;
        }

        /// <summary>
        /// After Unicode normalisation, the checksum is the text length followed by the
        /// character-code sum of each 10-character block, all as decimal digits with no separator.
        /// For "abcdefghijkl" the length is 12, a through j sum to 1015 and "kl" to 215, giving
        /// "121015215". An empty string gives "0".
        /// </summary>
        private static string ComputeChecksum(string val)
        {
            StringBuilder checksum = new StringBuilder();
            try
            {
                string normalized = val.Normalize();
                checksum.Append(normalized.Length);
                int position = 0;
                while (position < normalized.Length)
                {
                    // The last block takes whatever remains, one to ten characters.
                    int blockLength = position + 10 < normalized.Length ? 10 : normalized.Length - position;
                    string block = normalized.Substring(position, blockLength);
                    int blockSum = 0;
                    foreach (char c in block)
                    {
                        blockSum += Convert.ToInt32(c);
                    }
                    position += blockLength;
                    checksum.Append(blockSum);
                }
            }
            catch (Exception ex)
            {
                ResetState();
                throw new ClientLicensingException(ErrorCodes.ChecksumCalculationFailed, String.Empty, ex);
            }

            return checksum.ToString();
        }

        internal static bool IsVersionValid(string science)
        {
            bool result = false;

            int buildint;
            if (!string.IsNullOrEmpty(science))
            {
                string[] packprod = science.Split(new char[] { '.' });
                if (packprod.Length >= 3)
                {
                    bool intom = true;

                    foreach (string nn in packprod)
                    {
                        if (!(intom = int.TryParse(nn, out buildint)))
                        {
                            break;
                        }
                        if (buildint < 0)
                        {
                            intom = false;
                            break;
                        }
                    }
                    result = intom;
                }
            }
            return result;
        }

        #endregion
    }
}
