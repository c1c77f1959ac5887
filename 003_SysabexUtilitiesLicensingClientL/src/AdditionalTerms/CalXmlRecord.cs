/*
 * Keeps a per-product record of three optional dates, a count and a blocked flag, stored as
 * encrypted XML in a global variable whose key is "CALXML_" plus the product name. Load reads that
 * variable, decrypts it with StringCipher and reads the attributes of the root CalXml element.
 * Save builds the same element, encrypts its outer XML, and either updates the variable or adds
 * it. Dates are written and read with the invariant culture's format info, which the static
 * constructor sets up. Empty or unparsable dates become null.
 */
using System;
using Microsoft.SharePoint;
using Sysabex.Utilities.Licensing.ClientLicensing.Settings;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    class CalXmlRecord
    {    

        /// <summary>
        /// Prefix joined to the product name to form the global-variable key; Load and Save must
        /// build the key the same way or they address different variables.
        /// </summary>
        const string CAL_XML = "CALXML_";
        /// <summary>
        /// Both format fields are set once in the static constructor, so dates written by Save
        /// parse back the same way on any server culture.
        /// </summary>
        private static System.Globalization.CultureInfo ci;
        private static System.Globalization.DateTimeFormatInfo dt;
        /// <summary>
        /// Returns null when the global variable does not exist. Each of the five attributes must
        /// be present: the Attributes indexer returns null for a missing one, and reading .Value on
        /// it throws.
        /// </summary>
        public static CalXmlRecord Load(string productName)
        {          

            string value = Sysabex.Utilities.Licensing.ClientLicensing.Settings.GlobalVariables.Get(CAL_XML + productName);

            if (value == null)
            {
                return null;
            }

            // The stored value is the ciphertext written by Save, so it is decrypted before it is
            // parsed as XML.
            value = StringCipher.Decrypt(value);
            CalXmlRecord ul = new CalXmlRecord();            
            ul.m_code = productName;

            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            xd.LoadXml(value);
            System.Xml.XmlNode node = xd.SelectSingleNode("/CalXml");

            string v = node.Attributes["DateOfExcess"].Value;
            // Convert turns an empty or unparsable value into null rather than throwing, so a
            // blank date attribute loads as "not set".
            ul.DateOfExcess = Convert(v);

            string d = node.Attributes["DateOfLastVerification"].Value;
            ul.DateOfLastVerification = Convert(d);

            string u = node.Attributes["DateOfLastUserListEdit"].Value;
            ul.DateOfLastUserListEdit = Convert(u);
            
            string ts = node.Attributes["CalNumber"].Value;
            // An empty CalNumber leaves the default 0. A non-numeric value makes int.Parse throw.
            if (!string.IsNullOrEmpty(ts))
            {
                ul.CalNumber = int.Parse(ts);
            }

            string b = node.Attributes["BLOCKED"].Value;
            // Save writes this attribute with bool.ToString ("True"/"False"), which bool.Parse
            // accepts. An empty value leaves the flag false.
            if (!string.IsNullOrEmpty(b))
            {
                ul.BLOCKED = bool.Parse(b);
            }
          return ul;
        }

        /// <summary>
        /// Creates new instace of CalXml.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <returns>New instance of CalXml.</returns>
        public static CalXmlRecord Create(string productName)
        {
            // The new record is not stored until Save is called. DateOfExcess and
            // DateOfLastUserListEdit stay null and BLOCKED stays false.
            CalXmlRecord result = new CalXmlRecord();
            result.m_code = productName;
            result.DateOfLastVerification = System.DateTime.Now;
            result.CalNumber = 0;
            return result;
        }

        public static void Save(CalXmlRecord calXml)
        {
            // Null dates are written as empty attributes, so Load reads them back as null.
            System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
            System.Xml.XmlNode calsXmlNode = xd.CreateElement("CalXml");
            xd.AppendChild(calsXmlNode);

            System.Xml.XmlAttribute dateOfExcessAttr = xd.CreateAttribute("DateOfExcess");
            dateOfExcessAttr.InnerText = Convert(calXml.DateOfExcess);
            calsXmlNode.Attributes.Append(dateOfExcessAttr);

            System.Xml.XmlAttribute dateOfVerification = xd.CreateAttribute("DateOfLastVerification");
            dateOfVerification.InnerText = Convert(calXml.DateOfLastVerification);
            calsXmlNode.Attributes.Append(dateOfVerification);

            System.Xml.XmlAttribute dateOfLastUserListEditAttr = xd.CreateAttribute("DateOfLastUserListEdit");
            dateOfLastUserListEditAttr.InnerText = Convert(calXml.DateOfLastUserListEdit);
            calsXmlNode.Attributes.Append(dateOfLastUserListEditAttr);

            System.Xml.XmlAttribute calNumber = xd.CreateAttribute("CalNumber");
            calNumber.InnerText = calXml.CalNumber.ToString();
            calsXmlNode.Attributes.Append(calNumber);

            System.Xml.XmlAttribute blocked = xd.CreateAttribute("BLOCKED");
            blocked.InnerText = calXml.BLOCKED.ToString();
            calsXmlNode.Attributes.Append(blocked);

            string value = xd.OuterXml;
            value = StringCipher.Encrypt(value);

            string gKey = CAL_XML + calXml.m_code;
            // Updates an existing variable, otherwise adds it together with a description text.
            if (GlobalVariables.Exists(gKey))
            {
                GlobalVariables.Set(gKey, value);
                return;
            }
            GlobalVariables.Add(gKey, value, "CAL information. Deleting or changing will block applications.");
        }

        static CalXmlRecord()
        {
            ci = System.Globalization.CultureInfo.InvariantCulture;
            dt = ci.DateTimeFormat;
        }


        /// <summary>
        /// Parses with the invariant format info. An empty input, or any exception thrown during
        /// parsing, yields null.
        /// </summary>
        private static System.DateTime? Convert(string s)
        {
            System.DateTime? v;
            v = null;
            try
            {
                if (!string.IsNullOrEmpty(s))
                {
                    v = System.DateTime.Parse(s, dt);
                }
            }
            catch 
            {
                v = null;
            }
            return v;
        }

        /// <summary>
        /// The inverse of the parser above: null gives an empty string, and any other value is
        /// formatted with the invariant format info.
        /// </summary>
        private static string Convert(System.DateTime? v)
        {
            string s = string.Empty;
            try
            {
                if (v.HasValue && v.HasValue)
                {
                    s = v.Value.ToString(dt);
                }
            }
            catch 
            {
                s = string.Empty;
            }
            return s;
        }


        /// <summary>
        /// Backing fields for the properties below. A null date means the value was never set or
        /// could not be parsed.
        /// </summary>
        System.DateTime? dateOfExcess = null;
        System.DateTime? dateOfLastVeryfication = null;
        System.DateTime? dateOfLastUserListEditAttr = null;
        string m_code = string.Empty;

        /// <summary>
        /// Private, so instances come only from Load or Create.
        /// </summary>
        private CalXmlRecord()
        { 
        }

        public System.DateTime? DateOfExcess
        {
            get { return dateOfExcess; }
            set { dateOfExcess = value; }
        }

        public System.DateTime? DateOfLastVerification
        {
            get { return dateOfLastVeryfication; }
            set { dateOfLastVeryfication = value; }        
        }
      

        public System.DateTime? DateOfLastUserListEdit
        {
            get { return dateOfLastUserListEditAttr; }
            set { dateOfLastUserListEditAttr = value; }
        }

        int calNumberInternal = 0;
        public int CalNumber
        {
            get { return calNumberInternal; }
            set { calNumberInternal = value; }
        }

        bool blocked = false;
        public bool BLOCKED
        {
            get { return blocked; }
            set { blocked = value; }
        }
    }
}
