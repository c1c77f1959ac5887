using System;
using System.Xml;
using System.Globalization;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Represents the license attributes for a license type.
    /// </summary>
    public sealed class LicenseAttributes
    {
        /// <summary>
        /// Gets the license type of the license.
        /// </summary>
        /// <value>The type of the license.</value>
        public LicenseType LicenseType { get; private set; }

        /// <summary>
        /// Gets the amount of LicenseType instances.
        /// </summary>
        /// <value>The amount.</value>
        /// <remarks>The amount of LicenseType instances can be limited or unlimited. To be unlimited, the amout should be -1.</remarks>
        public int LicenseTypeQuantity { get; private set; }

        /// <summary>
        /// Gets a value indicating whether LicenseTypeQuantity should be treated as LicenseTypeQuantity+1.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if LicenseTypeQuantity should be treated as LicenseTypeQuantity+1; otherwise, <c>false</c>.
        /// </value>
        public bool LicenseTypeQuantityMoreThan { get; private set; }

        /// <summary>
        /// Gets a value indicating whether LicenseTypeQuantity should be treated as LicenseTypeQuantity-1.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if LicenseTypeQuantity should be treated as LicenseTypeQuantity-1; otherwise, <c>false</c>.
        /// </value>
        public bool LicenseTypeQuantityLessThan { get; private set; }

        /// <summary>
        /// Gets the amount of CALs.
        /// </summary>
        /// <value>The amount of CALs.</value>
        /// <remarks>The amount of CALs can be limited or unlimited. To be unlimited, the amout should be -1.</remarks>
        public int CALs { get; private set; }

        /// <summary>
        /// Gets the amount of FEWs.
        /// </summary>
        /// <value>The amount of FEWs.</value>
        /// <remarks>The amount of FEWs can be limited or unlimited. To be unlimited, the amout should be -1.</remarks>
        public int FEWs { get; private set; }

        /// <summary>
        /// Gets the amount of days the license will expire.
        /// </summary>
        /// <value>The days to license expire.</value>
        public int? DaysToLicenseExpire
        {
            // Whole days left, truncated and measured in local time: 2 days 23 hours gives 2. Once
            // ValidTo has passed the value stays 0, never negative. It is null when there is no
            // expiry date.
            get
            {
                if (this.ValidTo != null)
                {
                    if (DateTime.Now > this.ValidTo.Value)
                    {
                        return 0;
                    }
                    var timeSpan = this.ValidTo.Value - DateTime.Now;
                    return timeSpan.Days;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the date until which the license is valid.
        /// </summary>
        /// <value>
        /// 	The expiry date, or <c>null</c> if the license does not expire.
        /// </value>
        public DateTime? ValidTo { get; private set; }


        /// <summary>
        /// 0 when no order id is given. Constructors without an orderId parameter leave it at 0,
        /// and FromString yields 0 when the orderid element is absent.
        /// </summary>
        public int OrderId
        { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributes"/> class.
        /// </summary>
        /// <param name="licenseType">The type of the license.</param>
        /// <param name="licenseTypeQuantity">The amount of license types this license includes.</param>
        /// <param name="lessThan">if set to <c>true</c> then LicenseTypeQuantity should be treated as LicenseTypeQuantity-1.</param>
        /// <param name="moreThan">if set to <c>true</c> then LicenseTypeQuantity should be treated as LicenseTypeQuantity+1.</param>
        /// <param name="cals">The amount of CALs.</param>
        /// <param name="fews">The amount of FEWs.</param>
        public LicenseAttributes(LicenseType licenseType, int licenseTypeQuantity, bool lessThan, bool moreThan, int cals, int fews)
        {
            // ValidTo stays null, so DaysToLicenseExpire is null and the vt element is written
            // empty.
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = licenseTypeQuantity;
            this.LicenseTypeQuantityLessThan = lessThan;
            this.LicenseTypeQuantityMoreThan = moreThan;
            this.CALs = cals;
            this.FEWs = fews;
            this.ValidTo = null;
            this.OrderId = 0;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributes"/> class.
        /// </summary>
        /// <param name="licenseType">The type of the license.</param>
        /// <param name="licenseTypeQuantity">The amount of license types this license includes.</param>
        /// <param name="lessThan">if set to <c>true</c> then LicenseTypeQuantity should be treated as LicenseTypeQuantity-1.</param>
        /// <param name="moreThan">if set to <c>true</c> then LicenseTypeQuantity should be treated as LicenseTypeQuantity+1.</param>
        /// <param name="cals">The amount of CALs.</param>
        /// <param name="fews">The amount of FEWs.</param>
        /// <param name="orderId">The OrderId</param>
        public LicenseAttributes(LicenseType licenseType, int licenseTypeQuantity, bool lessThan, bool moreThan, int cals, int fews, int orderId)
        {
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = licenseTypeQuantity;
            this.LicenseTypeQuantityLessThan = lessThan;
            this.LicenseTypeQuantityMoreThan = moreThan;
            this.CALs = cals;
            this.FEWs = fews;
            this.ValidTo = null;
            this.OrderId = orderId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributes"/> class.
        /// </summary>
        /// <param name="licenseType">Type of the license.</param>
        /// <param name="licenseTypeQuantity">The license type quantity.</param>
        /// <param name="lessThan">if set to <c>true</c> [less than].</param>
        /// <param name="moreThan">if set to <c>true</c> [more than].</param>
        /// <param name="cals">The cals.</param>
        /// <param name="fews">The fews.</param>
        /// <param name="validTo">The valid to.</param>
        /// <param name="orderId">The order id.</param>
        public LicenseAttributes(LicenseType licenseType, int licenseTypeQuantity, bool lessThan, bool moreThan, int cals, int fews, DateTime validTo, int orderId)
        {
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = licenseTypeQuantity;
            this.LicenseTypeQuantityLessThan = lessThan;
            this.LicenseTypeQuantityMoreThan = moreThan;
            this.CALs = cals;
            this.FEWs = fews;
            this.ValidTo = validTo;
            this.OrderId = orderId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributes"/> class.
        /// </summary>
        /// <param name="licenseType">The type of the license.</param>
        /// <param name="cals">The amount of CALs.</param>
        /// <param name="fews">The amount of FEWs.</param>
        public LicenseAttributes(LicenseType licenseType, int cals, int fews)
        {
            // A quantity of -1 marks the license type count as unlimited, with both adjustments
            // off. OrderId keeps its default of 0.
            this.LicenseType = licenseType;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.LicenseTypeQuantity = -1;
            this.CALs = cals;
            this.FEWs = fews;
            this.ValidTo = null;
        }

        public LicenseAttributes(LicenseType licenseType, int cals, int fews, DateTime validTo)
        {
            this.LicenseType = licenseType;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.LicenseTypeQuantity = -1;
            this.CALs = cals;
            this.FEWs = fews;
            this.ValidTo = validTo;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributes"/> class.
        /// </summary>
        /// <param name="licenseType">The type of the license.</param>
        /// <param name="fews">The FEWs.</param>
        public LicenseAttributes(LicenseType licenseType, int fews)
        {
            // Only the FEW count is limited here. CALs and the type quantity are -1, meaning
            // unlimited.
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = -1;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.CALs = -1;
            this.FEWs = fews;
            this.ValidTo = null;
        }
        public LicenseAttributes(LicenseType licenseType, int fews, DateTime validTo)
        {
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = -1;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.CALs = -1;
            this.FEWs = fews;
            this.ValidTo = validTo;
        }

        public LicenseAttributes(LicenseType licenseType, DateTime validTo)
        {
            // Every count is unlimited, so only the expiry date restricts this license.
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = -1;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.CALs = -1;
            this.FEWs = -1;
            this.ValidTo = validTo;
        }
        public LicenseAttributes(LicenseType licenseType)
        {
            // Every count is unlimited and there is no expiry date.
            this.LicenseType = licenseType;
            this.LicenseTypeQuantity = -1;
            this.LicenseTypeQuantityLessThan = false;
            this.LicenseTypeQuantityMoreThan = false;
            this.CALs = -1;
            this.FEWs = -1;
            this.ValidTo = null;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This XML is the string form that FromString reads back, so the two must stay in
            // step.
            var resultString = string.Empty;

            var xmlDoc = new XmlDocument();
            var node = this.ToXmlNode(xmlDoc);

            resultString = node.OuterXml;

            return resultString;
        }

        /// <summary>
        /// Converts to XML node.
        /// </summary>
        /// <param name="xmlDoc">The XML document.</param>
        /// <returns></returns>
        public XmlNode ToXmlNode(XmlDocument xmlDoc)
        {
            // The element names are the stored format. Renaming one makes existing license strings
            // unreadable by FromString.
            var licenseAttributesNode = xmlDoc.CreateElement("licenseattributes");

            var typeNode = xmlDoc.CreateElement("ltype");
            var quantityNode = xmlDoc.CreateElement("ltypequant");
            var quantityLNode = xmlDoc.CreateElement("ltypequantless");
            var quantityMNode = xmlDoc.CreateElement("ltypequantmore");
            var calsNode = xmlDoc.CreateElement("cals");
            var fewsNode = xmlDoc.CreateElement("fews");
            var validToNode = xmlDoc.CreateElement("vt");
            var orderIdNode = xmlDoc.CreateElement("orderid");

            // The enum name is written, not its number, so renaming a LicenseType member breaks
            // Enum.Parse on stored strings.
            typeNode.InnerText = this.LicenseType.ToString();
            quantityNode.InnerText = this.LicenseTypeQuantity.ToString();
            // Booleans are written as "1" or "0". FromString treats anything other than "1" as
            // false.
            quantityLNode.InnerText = (this.LicenseTypeQuantityLessThan) ? "1" : "0";
            quantityMNode.InnerText = (this.LicenseTypeQuantityMoreThan) ? "1" : "0";
            calsNode.InnerText = this.CALs.ToString();
            fewsNode.InnerText = this.FEWs.ToString();
            // The invariant culture keeps the date text independent of the server's regional
            // settings. The general format keeps only whole seconds, so milliseconds are lost on a
            // round trip.
            validToNode.InnerText = (this.ValidTo.HasValue) ? this.ValidTo.Value.ToString(CultureInfo.InvariantCulture.DateTimeFormat) : string.Empty;
            orderIdNode.InnerText = this.OrderId.ToString();
            
            // FromString selects each child by path, so the order of elements does not affect
            // parsing.
            licenseAttributesNode.AppendChild(typeNode);
            licenseAttributesNode.AppendChild(quantityNode);
            licenseAttributesNode.AppendChild(quantityLNode);
            licenseAttributesNode.AppendChild(quantityMNode);
            licenseAttributesNode.AppendChild(calsNode);
            licenseAttributesNode.AppendChild(fewsNode);
            licenseAttributesNode.AppendChild(validToNode);
            licenseAttributesNode.AppendChild(orderIdNode);

            return licenseAttributesNode;
        }

        /// <summary>
        /// Creates a new LicenseAttributes instance from the passed string.
        /// </summary>
        /// <param name="licenseAttributesText">The license attributes text.</param>
        /// <returns>A LicenseAttributes instance.</returns>
        public static LicenseAttributes FromString(string licenseAttributesText)
        {
            // Every element except orderid must be present. A missing one makes SelectSingleNode
            // return null, and reading InnerText then throws. A malformed number or an unknown
            // type name also throws.
            var doc = new XmlDocument();
            doc.LoadXml(licenseAttributesText);

            LicenseType type = (LicenseType)Enum.Parse(typeof(LicenseType), doc.SelectSingleNode("licenseattributes/ltype").InnerText);
            int quantity = int.Parse(doc.SelectSingleNode("licenseattributes/ltypequant").InnerText);
            var quantityLess = (doc.SelectSingleNode("licenseattributes/ltypequantless").InnerText == "1") ? true : false;
            var quantityMore = (doc.SelectSingleNode("licenseattributes/ltypequantmore").InnerText == "1") ? true : false;
            int cals = int.Parse(doc.SelectSingleNode("licenseattributes/cals").InnerText);
            int fews = int.Parse(doc.SelectSingleNode("licenseattributes/fews").InnerText);
            // An empty vt means no expiry and selects the constructor without ValidTo. Dates are
            // parsed with the same invariant format they are written with.
            var validTo = doc.SelectSingleNode("licenseattributes/vt").InnerText;
            var orderIdNode = doc.SelectSingleNode("licenseattributes/orderid");
            int orderId = 0;
            // orderid is optional. Strings without it yield 0.
            if (orderIdNode != null)
                orderId = int.Parse(orderIdNode.InnerText);
            LicenseAttributes licenseAttributes = null;
            if (string.IsNullOrEmpty(validTo))
            {
                // create LicenseAttributes without ValidTo value
                licenseAttributes = new LicenseAttributes(type, quantity, quantityLess, quantityMore, cals, fews, orderId);
            }
            else
            {
                // create LicenseAttributes with ValidTo value
                var date = DateTime.Parse(validTo, CultureInfo.InvariantCulture.DateTimeFormat);
                licenseAttributes = new LicenseAttributes(type, quantity, quantityLess, quantityMore, cals, fews, date, orderId);
            }

            return licenseAttributes;
        }
    }
}
