/*
 * Holds one product's licensing state: name, optional parent, tracing value, trial days, install
 * and last-verification dates, license key, version, order id, machine/version parameters and
 * license attributes. It round-trips that state through an XML node, built by ToXml and read by
 * the XmlNode constructor. Operations that change state update the fields and then call Persist,
 * which stamps the verification time and merges the node through ClientLicensingTool. Keys are
 * checked by building a delimited "encrypt info" string from these fields and passing it, with the
 * key, to ClientLicensingTool.ValidateKeyCode. ValidateInternal combines the trial and date
 * checks, key verification, attribute expiry, lastError, the install flag, and the server and CAL
 * managers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using Microsoft.SharePoint;
using Sysabex.Utilities.Licensing.ClientLicensing.Settings;
using System.Globalization;
using System.Resources;
using Sysabex.Utilities.Licensing.ClientLicensing.Parameters;
using Sysabex.Utilities.Licensing.ClientLicensing.Parameters.Versions;
using System.Reflection;
using Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms;
using Sysabex.Utilities.Licensing.ClientLicensing.Interfaces;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Class for checking product license and user validation.
    /// </summary>
    public class ProductLicensingInfo
    {

        /// <summary>
        /// Parameter objects whose runtime values feed EncryptInfoGetter. Only their types are
        /// persisted, as "h" children of the "par" element.
        /// </summary>
        private ParameterList parameters;
        /// <summary>
        /// For a product with a parent, ProductKeyAvailable requires this to be true.
        /// SetParentKeyAvailable changes it, and ToXml does not write it.
        /// </summary>
        private bool isParent;
        private bool licenseKeyVerified;
        private bool isInstalled;
        /// <summary>
        /// Last ClientLicensingErrors code. It is set before each ClientLicensingException is
        /// thrown and reset to NoError after successful steps. ValidateInternal fails unless it is
        /// NoError.
        /// </summary>
        private int lastError;
        /// <summary>
        /// Order id. ProductKeyAvailable requires it to be above zero, and EncryptInfoGetter embeds
        /// it when its argument is false.
        /// </summary>
        private int buyID;
        /// <summary>
        /// Persisted as the "calsobj" attribute and read back by the XML constructor.
        /// </summary>
        private bool callsObjectsCreated = false;
        private bool needSave = false;
        private CalManagement _calMng;
        private ServerManagement _serverMng;
        private LicenseAttributes _licenseAttributes;

        public string ProductName
        {
            get { return productName; }
        }

        public string ParentProductName
        {
            get { return parentProductName; }
        }

        public string TracingValue
        {
            get { return tracingValue; }
        }

        public int ParametersCount
        {
            get { return parameters.Count; }
        }

        public bool Installed
        {
            get { return isInstalled; }
        }

        /// <summary>
        /// True only when all of these hold: the product is installed, there is no error, the order
        /// id is positive, the name is non-empty, and, if a parent is named, isParent is set.
        /// </summary>
        public bool ProductKeyAvailable
        {
            get
            {
                bool buyIDVerified = buyID > 0;
                bool lastErrorVerified = (lastError == 0);
                bool parentAvailable = true;
                if (!string.IsNullOrEmpty(parentProductName))
                {
                    parentAvailable = isParent;
                }
                return ((isInstalled && lastErrorVerified) && buyIDVerified  && parentAvailable && !string.IsNullOrEmpty(productName));
            }
        }

        public string Version
        {
            get { return licenseVersion; }
        }

        public string LicenseKey
        {
            get { return licenseKey; }
        }

        public DateTime InstallDate
        {
            get { return installDate; }
        }

        public bool Valid
        {
            get
            {
                // Each read reruns the full validation without a user, so the per-user CAL check
                // is skipped but the server check and the user-list date check still apply.
                return ValidateInternal(null);
            }
        }

        public bool ValidLicense
        {
            get
            {
                return (Valid && !string.IsNullOrEmpty(LicenseKey));
            }
        }

        /// <summary>
        /// Gets count of trial days.
        /// </summary>
        public int TrialPeriod
        {
            get
            {
              
                    // Example: with trialDays 30 and an install 12 whole days ago this returns 18;
                    // at 30 or more days it returns 0. A value of -1 (no trial activated yet) is
                    // returned unchanged.
                    int courseDays = DateTime.Now.Subtract(installDate).Days;
                    if (trialDays == -1)
                    {
                        return trialDays;
                    }
                    if (courseDays >= trialDays)
                    {
                        return 0;
                    }
                    return trialDays - courseDays;                
            }
        }

        /// <summary>
        /// Gets id of buy (default value if zero).
        /// </summary>
        public int BuyID
        {
            get
            {
                return buyID;
            }
        }

        public bool IsDeveloperVersion
        {
            get
            {
                // False when no attributes are set. Every constructor assigns them, so in practice
                // it depends on LicenseType.
                return _licenseAttributes != null && _licenseAttributes.LicenseType == LicenseType.Developer;
            }
        }

        internal bool CALsManagementObjectsCreated
        {
            get { return callsObjectsCreated; }
            set { callsObjectsCreated = value; }
        }

        internal bool NeedSave
        {
            get { return needSave; }
            set { needSave = value; }
        }

        public LicenseAttributes LicenseAttributes
        {
            get { return _licenseAttributes; }
        }

        /// <summary>
        /// Runs the main constructor first, which validates the name and version and creates
        /// default attributes and managers. It then replaces the attributes and builds new managers
        /// bound to this instance.
        /// </summary>
        internal ProductLicensingInfo(int buyid,
                                        bool isparent,
                                        string productname, //název licencovaného produktu
                                        string parentproductname, //název rodièovského produktu
                                        string trackingvalue, //Tracking value
                                        int trialdays,
                                        string uid, //uid
                                        string version, //verze vydána pro verzi produktu
                                        DateTime installdate,
                                        DateTime lastverific, LicenseAttributes licenseAttributes)
            : this(buyid, isparent, productname, parentproductname, trackingvalue, trialdays, uid, version, installdate, lastverific)
        {
            this._licenseAttributes = licenseAttributes;
            _calMng = new CalManagement(this);
            _serverMng = new ServerManagement(this);
        }

        string productName = string.Empty;
        string parentProductName = string.Empty;
        string tracingValue = string.Empty;
        /// <summary>
        /// Placeholder dates used until a constructor assigns the real ones.
        /// </summary>
        DateTime installDate = new DateTime(1900, 1, 1);
        DateTime lastVerification = new DateTime(1900, 1, 1);
        string licenseKey = string.Empty;
        string licenseVersion = string.Empty;
        /// <summary>
        /// -1 means "no trial activated yet". ActivateLicense relies on this to detect first
        /// activation.
        /// </summary>
        int trialDays = -1;
        /// <summary>
        /// Throws on an empty product name or an empty or invalid version, recording the matching
        /// error code first. The product is marked as installed.
        /// </summary>
        internal ProductLicensingInfo(int buyid,
                                        bool isparent,
                                        string productname, //název licencovaného produktu
                                        string parentproductname, //název rodièovského produktu
                                        string trackingvalue, //Tracking value
                                        int trialdays,
                                        string uid, //uid
                                        string version, //verze vydána pro verzi produktu
                                        DateTime installdate,
                                        DateTime lastverific)
        {

            parameters = new ParameterList();
            buyID = buyid;
            isParent = isparent;
            trialDays = trialdays;
            tracingValue = trackingvalue;
            if (!string.IsNullOrEmpty(productname))
            {
                this.productName = productname;
            }
            else
            {
                lastError = (int)ClientLicensingErrors.ProductNameIsNull;
                throw new ClientLicensingException(lastError);
            }
            this.parentProductName = parentproductname != null ? parentproductname : string.Empty;
            licenseKey = uid != null ? uid : string.Empty;
            installDate = installdate;
            lastVerification = lastverific;
            isInstalled = true;
            if (!string.IsNullOrEmpty(version))
            {
                if (ClientLicensingTool.IsVersionValid(version))
                {
                    licenseVersion = version;
                }
                else
                {
                    lastError = (int)ClientLicensingErrors.VersionFormatIncorrect;
                    throw new ClientLicensingException(lastError);
                }
            }
            else
            {
                lastError = (int)ClientLicensingErrors.VersionIsNull;
                throw new ClientLicensingException(lastError);
            }
            lastError = (int)ClientLicensingErrors.NoError;
            _licenseAttributes = new LicenseAttributes(LicenseType.None, -1, false, false, -1, -1, 0);
            _calMng = new CalManagement(this);
            _serverMng = new ServerManagement(this);
        }


        /// <summary>
        /// Reads the attributes n, buy, i, tv, tp, d1, d2 and v, plus n2 only when the element is
        /// named "m", and the child elements l, par and licenseattributes, matching what ToXml
        /// writes. ClientLicensingExceptions pass through unchanged; any other failure, such as a
        /// missing attribute, is wrapped as XmlReadError.
        /// </summary>
        internal ProductLicensingInfo(bool isparent, XmlNode productNode)
        {
            parameters = new ParameterList();
            isParent = isparent;
            try
            {
                productName = productNode.Attributes["n"].Value;
                buyID = int.Parse(productNode.Attributes["buy"].Value);

                bool isinstalled = false;
                if (productNode.Attributes["i"].Value == "1")
                {
                    isinstalled = true;
                }
                this.isInstalled = isinstalled;
                if (string.IsNullOrEmpty(productName))
                {
                    lastError = (int)ClientLicensingErrors.ProductNameIsNull;
                    throw new ClientLicensingException(lastError);
                }
                if (productNode.Name == "m")
                {
                    parentProductName = productNode.Attributes["n2"].Value;
                }
                else
                {
                    parentProductName = string.Empty;
                }
                this.tracingValue = productNode.Attributes["tv"].Value;
                this.trialDays = Convert.ToInt32(productNode.Attributes["tp"].Value);
         
                // Both dates are first parsed with invariant format info. If either parse fails,
                // both are parsed again with the current culture, and a failure there reaches the
                // outer catch as XmlReadError.
                bool parse = false; 
                try
                {
                    this.installDate = DateTime.Parse(productNode.Attributes["d1"].Value, DateTimeFormatInfo.InvariantInfo);
                    this.lastVerification = DateTime.Parse(productNode.Attributes["d2"].Value, DateTimeFormatInfo.InvariantInfo);
                    parse = true;
                }
                catch 
                {
               
                }
                if( !parse)
                {
                    this.installDate = Convert.ToDateTime(productNode.Attributes["d1"].Value, DateTimeFormatInfo.CurrentInfo);
                    this.lastVerification = Convert.ToDateTime(productNode.Attributes["d2"].Value, DateTimeFormatInfo.CurrentInfo);
                }
                this.licenseKey = productNode.SelectSingleNode("l").InnerText;
                string licensedVersion = productNode.Attributes["v"].Value;

                if (!string.IsNullOrEmpty(licensedVersion))
                {
                    if (ClientLicensingTool.IsVersionValid(licensedVersion))
                    {
                        licenseVersion = licensedVersion;
                    }
                    else
                    {
                        lastError = (int)ClientLicensingErrors.VersionFormatIncorrect;
                        throw new ClientLicensingException(lastError);
                    }
                }
                else
                {
                    lastError = (int)ClientLicensingErrors.VersionIsNull;
                    throw new ClientLicensingException(lastError);
                }
                // Optional attribute. When it is missing the field keeps false; when it cannot be
                // parsed, TryParse sets it to false.
                XmlAttribute callsObjectAttr = productNode.Attributes["calsobj"];
                if (callsObjectAttr != null)
                {
                    bool.TryParse(callsObjectAttr.InnerText, out callsObjectsCreated);
                }
                XmlNode parametersNode = productNode.SelectSingleNode("par");
                // The "par" element must exist. Each child's "t" value must map to a known
                // parameter type, or AddParameter throws UnknownParameterType, which is rethrown
                // as is.
                foreach (XmlNode parNode in parametersNode.ChildNodes)
                {
                    ParameterTypes pty = (ParameterTypes)Convert.ToInt32(parNode.Attributes["t"].Value);
                    AddParameter(pty);
                }         
                //licenseAttributes
                    XmlNode licenseAttrNode = productNode.SelectSingleNode("licenseattributes");
                    // A node without "licenseattributes" gets default attributes with
                    // LicenseType.None.
                    if (licenseAttrNode != null)
                    {
                        _licenseAttributes = LicenseAttributes.FromString(licenseAttrNode.OuterXml);
                    }
                    else
                    {
                        _licenseAttributes = new LicenseAttributes(LicenseType.None, -1, false, false, -1, -1, 0);
                    }
                    _calMng = new CalManagement(this);
                    _serverMng = new ServerManagement(this);

            }
            catch (ClientLicensingException clex)
            {
                throw clex;
            }
            catch (Exception ex)
            {
                lastError = (int)ClientLicensingErrors.XmlReadError;
                throw new ClientLicensingException(lastError, string.Empty, ex);
            }
            lastError = (int)ClientLicensingErrors.NoError;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        internal void SetServerManagement( ServerManagement serverMng)
        {
            _serverMng = serverMng;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        internal ServerManagement GetServerManagement()
        {
            return _serverMng;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        internal void SetCalManagement(CalManagement calMng)
        {
            _calMng = calMng;
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        internal CalManagement GetCalManagement()
        {
            return _calMng;
        }

        /// <summary>
        /// Maps each enum value to its parameter class. Any other value records
        /// UnknownParameterType and throws.
        /// </summary>
        internal void AddParameter(ParameterTypes pType)
        {
            ParameterTypes prmType = pType;
            switch (prmType)
            {
                case ParameterTypes.MachineName:
                    parameters.Add(new MachineNameParameter());
                    break;

                case ParameterTypes.OSVersion:
                    parameters.Add(new OsVersionParameter());
                    break;

                case ParameterTypes.ProcessorCount:
                    parameters.Add(new ProcessorCountParameter());
                    break;

                case ParameterTypes.MajorMinorBuildVersion:
                    parameters.Add(new MajorMinorBuildVersionParameter());
                    break;

                case ParameterTypes.MajorMinorVersion:
                    parameters.Add(new MajorMinorVersionParameter());
                    break;

                case ParameterTypes.MajorVersion:
                    parameters.Add(new MajorVersionParameter());
                    break;
                case ParameterTypes.FarmID:
                    parameters.Add(new FarmIdParameter());
                    break;
                default:
                    lastError = (int)ClientLicensingErrors.UnknownParameterType;
                    throw new ClientLicensingException(lastError);
            }
        }

        internal bool RemoveParameter(ParameterTypes pType)
        {
            bool removed = false;
            removed = parameters.RemoveByType(pType);
            return removed;
        }

        internal void CheckExpiry()
        {
            // Persists only if more than an hour has passed since the last verification. Example:
            // verified at 10:00, no write at 10:30, write at 11:05.
            DateTime tryAfterDate = lastVerification.AddHours(1d);
            if (tryAfterDate < DateTime.Now)
            {
                Persist();
            }
        }

        /// <summary>
        /// Saves the licensing info of the product.
        /// </summary>
        internal void Persist()
        {
            // A last-verification time earlier than the install time is rejected with
            // DateOfVerificationLowerThenInstall and nothing is written. Otherwise the time is
            // stamped before ToXml, so the stored "d2" is the new value. The stamp stays in memory
            // even if the merge fails.
            if (installDate <= lastVerification)
            {
                lastVerification = DateTime.Now;
                try
                {
                    ClientLicensingTool.MergeProductNode(ToXml());
                }
                catch (ClientLicensingException clex)
                {
                    throw clex;
                }
                catch (Exception ex)
                {
                    lastError = (int)ClientLicensingErrors.XmlIOError;
                    throw new ClientLicensingException(lastError, string.Empty, ex);
                }
                lastError = (int)ClientLicensingErrors.NoError;
            }
            else
            {
                lastError = (int)ClientLicensingErrors.DateOfVerificationLowerThenInstall;
                throw new ClientLicensingException(lastError);
            }
        }

        /// <summary>
        /// Sets the flag, then applies the hourly check, so a write happens only if an hour has
        /// passed.
        /// </summary>
        internal void SetParentKeyAvailable(bool val)
        {
            isParent = val;
            CheckExpiry();
        }

        /// <summary>
        /// Gets values of all parameters.
        /// </summary>
        /// <returns>all parameters in <c>XmlNode</c></returns>
        internal XmlNode ToXml()
        {
            // The returned node belongs to this temporary document. It is "m" with an "n2"
            // attribute for a product with a parent, otherwise "p". Its attribute names match
            // those the XML constructor reads, so the two round-trip.
            XmlDocument tempDoc = new XmlDocument();
            try
            {
                XmlNode pINode;
                if (!string.IsNullOrEmpty(parentProductName))
                {
                    pINode = tempDoc.CreateElement("m");
                    XmlAttribute mIattrm2 = tempDoc.CreateAttribute("n2");
                    mIattrm2.Value = parentProductName;
                    pINode.Attributes.Append(mIattrm2);
                }
                else
                {
                    pINode = tempDoc.CreateElement("p");
                }
                XmlAttribute iattrTv = tempDoc.CreateAttribute("tv");
                XmlAttribute iAttrTp = tempDoc.CreateAttribute("tp");
                XmlAttribute iattrn = tempDoc.CreateAttribute("n");
                XmlAttribute iattrd1 = tempDoc.CreateAttribute("d1");
                XmlAttribute iattrd2 = tempDoc.CreateAttribute("d2");
                XmlAttribute iattri = tempDoc.CreateAttribute("i");
                XmlAttribute iattrv = tempDoc.CreateAttribute("v");
                XmlAttribute iattrbuy = tempDoc.CreateAttribute("buy");
                XmlAttribute iAttrCals = tempDoc.CreateAttribute("calsobj");
                iattrTv.Value = tracingValue;
                iAttrTp.Value = trialDays.ToString();
                iattrn.Value = productName;
                // Dates are written with invariant format info, the first format the XML
                // constructor tries.
                iattrd1.Value = installDate.ToString(DateTimeFormatInfo.InvariantInfo);
                iattrd2.Value = lastVerification.ToString(DateTimeFormatInfo.InvariantInfo);
                iattri.Value = isInstalled ? "1" : "0";
                iattrv.Value = licenseVersion;
                iattrbuy.Value = buyID.ToString();
                iAttrCals.Value = callsObjectsCreated.ToString();

                pINode.Attributes.Append(iattrTv);
                pINode.Attributes.Append(iAttrTp);
                pINode.Attributes.Append(iattrn);
                pINode.Attributes.Append(iattrd1);
                pINode.Attributes.Append(iattrd2);
                pINode.Attributes.Append(iattri);
                pINode.Attributes.Append(iattrv);
                pINode.Attributes.Append(iattrbuy);
                pINode.Attributes.Append(iAttrCals);

                XmlNode licNode = tempDoc.CreateElement("l");
                licNode.InnerText = licenseKey;
                pINode.AppendChild(licNode);

                XmlNode parNode = tempDoc.CreateElement("par");

                foreach (IParameter param in parameters)
                {
                    XmlNode htNode = tempDoc.CreateElement("h");
                    XmlAttribute htNodeType = tempDoc.CreateAttribute("t");
                    htNodeType.Value = ((int)param.ParameterType).ToString();
                    htNode.Attributes.Append(htNodeType);
                    parNode.AppendChild(htNode);
                }

                pINode.AppendChild(parNode);

                //license attributes

                XmlNode licenseAttrNode = _licenseAttributes.ToXmlNode(tempDoc);
                pINode.AppendChild(licenseAttrNode);

                lastError = (int)ClientLicensingErrors.NoError;
                return pINode;
            }
            catch (Exception ex)
            {
                lastError = (int)ClientLicensingErrors.XmlWriteError;
                throw new ClientLicensingException(lastError, string.Empty, ex);
            }
        }

        public ParameterTypes[] GetParameterTypes()
        {
            // Types are returned in the same order as the parameter list, which is also the order
            // EncryptInfoGetter uses.
            ParameterTypes[] parTypes = new ParameterTypes[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                parTypes[i] = parameters[i].ParameterType;
            }
            return parTypes;
        }

        /// <summary>
        /// Gets product key (like 00000-00000-00000-00000-00000-00000-00000-00000-00000).
        /// </summary>
        /// <returns>product key</returns>
        public string GetProductKey()
        {
            // The key is computed from the encrypt info with the order id replaced by zero. A
            // failure inside ProductKeyGetter, which is already a ProductKeyError exception,
            // becomes the inner exception of the one thrown here.
            string productKey = string.Empty;
            try
            {
                productKey = ProductKeyGetter();
            }
            catch (Exception ex)
            {
                throw new ClientLicensingException(10071, string.Empty, ex);
            }
            lastError = (int)ClientLicensingErrors.NoError;
            return productKey;
        }
        /// <summary>
        /// Sets the license key.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>True if license was set.</returns>
        public bool SetLicenseKey(string licenseKey)
        {
            // Acts only when ProductKeyAvailable. The key is checked against encrypt info carrying
            // the real order id; a failing key clears the stored key, and the state is persisted
            // either way. When no product key is available it returns false and changes nothing.
            bool keyIsValid = false;
            if (this.ProductKeyAvailable)
            {
                string encryptInfo = EncryptInfoGetter(false);
                keyIsValid = LicenseKeyIsValid(encryptInfo, licenseKey);
                if (keyIsValid)
                {
                    this.licenseKey = licenseKey;
                }
                else
                {
                    this.licenseKey = string.Empty;
                }
                licenseKeyVerified = keyIsValid;
                Persist();
            }
            lastError = (int)ClientLicensingErrors.NoError;
            return keyIsValid;

        }

        /// <summary>
        /// Sets the license key.
        /// </summary>
        /// <param name="licenseKey">license key</param>
        /// <param name="v2">operation to v2 license key</param>
        /// <returns>True if license key is correct.</returns>
        public bool SetLicenseKey(string licenseKey, bool v2)
        {
            bool keyIsValid = false;
            if (!v2)
            {
                this.SetLicenseKey(licenseKey);
            }
            else
            {
                string value = String.Empty;
                string sn = String.Empty;
                try
                {
                    // A v2 key has this layout: 5 characters encoding a start index, 5 encoding a
                    // length, then the rest. Example: if the seeds parse to 3 and 4 and the rest
                    // is "ABCDEFGHIJ", the encoded attribute data is "DEFG" and the serial is
                    // "ABCHIJ".
                    string indexseedString = licenseKey.Substring(0, 5);
                    string lengthseedString = licenseKey.Substring(5, 5);
                    string shortLicence = licenseKey.Substring(10, licenseKey.Length - 10);

                    int startIndex = ClientLicensingTool.ParseSmallInt(indexseedString);
                    int length = ClientLicensingTool.ParseSmallInt(lengthseedString);
                    value = shortLicence.Substring(startIndex, length);

                    sn = shortLicence.Remove(startIndex, length);

                    string decryptedValue = ClientLicensingTool.DecodeKeyCode(value);
                    // Parsing the attributes here only proves the data decodes. Any failure in
                    // slicing, decoding or parsing becomes V2KeyIsNotCorrect.
                    LicenseAttributes licenseAttributes = LicenseAttributes.FromString(decryptedValue);

                    lastError = (int)ClientLicensingErrors.NoError;

                }
                catch (Exception)
                {
                    throw new ClientLicensingException((int)ClientLicensingErrors.V2KeyIsNotCorrect);
                }

                if (lastError == (int)ClientLicensingErrors.NoError)
                {
                    // The serial is tried first against encrypt info with the order id zeroed,
                    // then against the real order id.
                    string encryptInfo = EncryptInfoGetter(true);
                    keyIsValid = LicenseKeyIsValid(encryptInfo, sn);
                    if (!keyIsValid)
                    {
                        encryptInfo = EncryptInfoGetter(false);
                        keyIsValid = LicenseKeyIsValid(encryptInfo, sn);
                    }
                    if (keyIsValid)
                    {
                        licenseKey = sn;
                        string s = ClientLicensingTool.DecodeKeyCode(value);
                        // On success the decoded attributes replace the current ones and the order
                        // id is taken from them. The state is persisted whether or not the serial
                        // matched.
                        _licenseAttributes = LicenseAttributes.FromString(s);
                        buyID = _licenseAttributes.OrderId;
                    }
                    licenseKeyVerified = keyIsValid;
                    Persist();
                    lastError = (int)ClientLicensingErrors.NoError;
                }
            }
            return keyIsValid;
        }

        /// <summary>
        /// Like ActivateLicense, but trial days and dates are left untouched. The parameter list is
        /// rebuilt from scratch, and a null array leaves it empty.
        /// </summary>
        internal void ReplaceLicense(string productVersion, string trackingValue, Sysabex.Utilities.Licensing.ClientLicensing.Parameters.ParameterTypes[] parameterType)
        {
            if (!string.IsNullOrEmpty(productVersion))
            {
                this.licenseVersion = productVersion;
                this.tracingValue = trackingValue;
                parameters.Clear();
                if (parameterType != null)
                {
                    foreach (ParameterTypes parType in parameterType)
                    {
                        AddParameter(parType);
                    }
                }
                isInstalled = true;
            }
            else
            {
                lastError = (int)ClientLicensingErrors.VersionIsNull;
                throw new ClientLicensingException(lastError);
            }
            Persist();
            lastError = (int)ClientLicensingErrors.NoError;
        }


        /// <summary>
        /// Activates the license.
        /// </summary>
        /// <param name="productVersion">The product version.</param>
        /// <param name="trackingValue">The tracking value.</param>
        /// <param name="trialDays">The trial days.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        internal void ActivateLicense(string productVersion, string trackingValue, int trialDays, Sysabex.Utilities.Licensing.ClientLicensing.Parameters.ParameterTypes[] parameterType)
        {
            if (!string.IsNullOrEmpty(productVersion))
            {
                // First activation (trialDays -1) stores the trial length and stamps the install
                // and verification times. Later calls must pass the same length: with 30 stored,
                // passing 14 throws TrialDaysMissingMatch.
                if (this.trialDays == -1)
                {
                    this.trialDays = trialDays;
                    this.installDate = DateTime.Now;
                    this.lastVerification = DateTime.Now;
                }
                else if (this.trialDays != trialDays)
                {
                    lastError = (int)ClientLicensingErrors.TrialDaysMissingMatch;
                    throw new ClientLicensingException(lastError);
                }
                this.licenseVersion = productVersion;
                this.tracingValue = trackingValue;
                parameters.Clear();
                if (parameterType != null)
                {
                    foreach (ParameterTypes parType in parameterType)
                    {
                        AddParameter(parType);
                    }
                }
                isInstalled = true;
            }
            else
            {
                lastError = (int)ClientLicensingErrors.VersionIsNull;
                throw new ClientLicensingException(lastError);
            }
            Persist();
            lastError = (int)ClientLicensingErrors.NoError;
        }

        internal void Uninstall()
        {
            // Once persisted, ProductKeyAvailable and validation report false until an activation
            // or replace sets the flag again.
            isInstalled = false;
            Persist();
            lastError = (int)ClientLicensingErrors.NoError;
        }

        public void SetBuyID(int buyID)
        {
            // Negative ids are clamped to 0, and 0 makes ProductKeyAvailable false.
            if (buyID < 0)
            {
                this.buyID = 0;
            }
            else
            {
                this.buyID = buyID;
            }
            Persist();
        }

        /// <summary>
        /// Verifies license.
        /// </summary>
        /// <returns></returns>
        public bool VerifyLicense()
        {
            // Tries encrypt info with the real order id first, then with the order id zeroed, so a
            // key matching either form passes. The result is cached in licenseKeyVerified, which
            // ValidateInternal reads.
            string encryptInfo = EncryptInfoGetter(false);
            if (!string.IsNullOrEmpty(this.licenseKey) && ProductKeyAvailable)
            {
                bool versionValid = LicenseKeyIsValid(encryptInfo, licenseKey);
                if (!versionValid)
                {
                    encryptInfo = EncryptInfoGetter(true);
                    versionValid = LicenseKeyIsValid(encryptInfo, licenseKey);
                }
                this.licenseKeyVerified = versionValid;
            }
            else
            {
                this.licenseKeyVerified = false;
            }
            return licenseKeyVerified;
        }

        /// <summary>
        /// Validates the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>True if license is valid.</returns>
        public bool Validate(SPUser user)
        {
            // Unlike the Valid property, this path also applies the per-user CAL check.
            if (user == null)
            {
                throw new Exception("Parameter 'user' cannot be null.");
            }


            return ValidateInternal(user);
        }

        public bool CalExceeded(out int actualCals, out int allCals)
        {
            bool exceeded = _calMng.CalExceeded(out actualCals, out allCals);
            return exceeded;
        }

        public bool ServerExceeded(out int actualServers, out int allServers)
        {
            bool exceeded = _serverMng.ServerExceeded(out actualServers, out allServers);
            return exceeded;
        }

        /// <summary>
        /// Gets product key (like 00000-00000-00000-00000-00000-00000-00000-00000-00000).
        /// </summary>
        /// <returns>product key string</returns>
        private string ProductKeyGetter()
        {
            string productKey = string.Empty;
            try
            {
                productKey = ClientLicensingTool.ComputeKeyCode(EncryptInfoGetter(true));
            }
            catch (Exception ex)
            {
                lastError = (int)ClientLicensingErrors.ProductKeyError;
                throw new ClientLicensingException(lastError, string.Empty, ex);
            }
            lastError = (int)ClientLicensingErrors.NoError;
            return productKey;
        }
        /// <summary>
        /// Encrypts the info.
        /// </summary>
        /// <param name="includeOrderID">if set to <c>true</c> order id is replaced by zero in encrypt info.</param>
        /// <returns></returns>
        private string EncryptInfoGetter(bool includeOrderID)
        {
            StringBuilder toNum = new StringBuilder();
            string encryptInfo = string.Empty;
            // Each entry becomes "typeNumber:;value", and all entries follow the
            // "orderId#%&productName#%&tracingValue" head, each with a "#%&" separator.
            string[] parametersValue = new string[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                string type = string.Empty;
                if (parameters[i].ParameterType == ParameterTypes.MajorVersion ||
                    parameters[i].ParameterType == ParameterTypes.MajorMinorVersion ||
                    parameters[i].ParameterType == ParameterTypes.MajorMinorBuildVersion)
                {
                    // For version parameters the licensed version is used, cut to as many
                    // dot-separated parts as the runtime value has. Example: licenseVersion
                    // "2.1.5" with a runtime value "3.0" gives "2.1". licenseVersion needs at
                    // least that many parts, or programMaskVer[j] throws.
                    type = parameters[i].GetValue();
                    string[] programMaskVer = licenseVersion.Split('.');
                    string[] verVer = type.Split('.');

                    string verifyVer = string.Empty;
                    for (int j = 0; j < verVer.Length; j++)
                    {
                        verifyVer = string.Format("{0}{1}", verifyVer, programMaskVer[j]);
                        if (j + 1 < verVer.Length)
                        {
                            verifyVer = string.Format("{0}.", verifyVer);
                        }
                    }
                    type = string.Format("{0}:;{1}", ((int)parameters[i].ParameterType).ToString(), verifyVer);
                }
                else
                {
                    type = string.Format("{0}:;{1}", ((int)parameters[i].ParameterType).ToString(), parameters[i].GetValue());
                }
                parametersValue[i] = type;
            }
            if (includeOrderID)
            {
                toNum.Append(string.Format("{0}#%&{1}#%&{2}", "0", productName, tracingValue));
            }
            else
            {
                toNum.Append(string.Format("{0}#%&{1}#%&{2}", this.buyID, productName, tracingValue));
            }
            if (parametersValue.Length > 0)
            {
                foreach (string par in parametersValue)
                {
                    toNum.Append(string.Format("#%&{0}", par));
                }
            }
            // A product with a parent appends "^!$" and the parent's encrypt info, which always
            // carries the parent's real order id. A change in the parent's data therefore changes
            // the child's string.
            if (!string.IsNullOrEmpty(parentProductName))
            {
                ProductLicensingInfo pli = ClientLicensingTool.GetProductLicensingInfo(parentProductName);
                string parentEncryptInfo = pli.EncryptInfoGetter(false);
                toNum.Append("^!$");
                toNum.Append(parentEncryptInfo);
            }
            return toNum.ToString();
        }

        /// <summary>
        /// Determines whether [is license key valid] [the specified encrypt info].
        /// </summary>
        /// <param name="encryptInfo">The encrypt info.</param>
        /// <param name="key">The license key.</param>
        /// <returns></returns>
        private bool LicenseKeyIsValid(string encryptInfo, string key)
        {
            bool verifyVersion = false;
            // An empty info string or key returns false without calling the validator.
            if (!string.IsNullOrEmpty(encryptInfo) && !string.IsNullOrEmpty(key))
            {
                verifyVersion = ClientLicensingTool.ValidateKeyCode(encryptInfo, key);
            }
            return verifyVersion;
        }

        /// <summary>
        /// Real method for license validation.
        /// </summary>
        /// <param name="user">The user or null if only the license is validated.</param>
        /// <returns>True if license is valid.</returns>
        private bool ValidateInternal(SPUser user)
        {
            //in trial or install period
            bool videreurn = false;

            // Counts whole days only. Example: trialDays 30 and an install 29 days 23 hours ago
            // gives 29 < 30, so the product is still in trial. With trialDays -1 this is false.
            bool inTrial = (DateTime.Now - installDate).Days < trialDays;
            // Fails if the system clock is earlier than the last verification time, or if that
            // time is earlier than the install time.
            bool inWork = installDate <= lastVerification && lastVerification <= DateTime.Now;
            if (inWork)
            {
                //no license key - use trial days
                if (!string.IsNullOrEmpty(licenseKey))
                {
                    VerifyLicense();
                    // For a typed license with a verified key, a null DaysToLicenseExpire means no
                    // expiry, a positive value means valid, and 0 or less means expired. With
                    // LicenseType.None only the key check counts.
                    if (_licenseAttributes.LicenseType != LicenseType.None && licenseKeyVerified)
                    {
                        int? delCount = _licenseAttributes.DaysToLicenseExpire;
                        if (delCount.HasValue)
                        {
                            if (_licenseAttributes.DaysToLicenseExpire.Value > 0)
                            {
                                videreurn = true;
                            }
                            else
                            {
                                videreurn = false;
                            }
                        }
                        else
                        {
                            videreurn = true;
                        }
                    }
                    else
                    {
                        videreurn = licenseKeyVerified;
                    }
                }
                else
                {
                    // Without a key, validity depends only on the trial window.
                    videreurn = inTrial;
                }
            }
            else
            {
                videreurn = false;
            }
            bool lastErrorV = lastError == (int)ClientLicensingErrors.NoError;
            videreurn = videreurn && lastErrorV && isInstalled;


            // This static call runs on every validation. Because && short-circuits, the server,
            // user and list-date checks after it are skipped once the result is already false.
            CalManagement.VerifyUserListEventReceivers();
            videreurn = videreurn && _serverMng.Check();

            if (user != null)
            {
                videreurn = videreurn && _calMng.IsUserAllowed(user.LoginName);
            }

            videreurn = videreurn && _calMng.CheckLastUserListVerificationDate();

            return videreurn;
        }
    }
}
