using System;
using System.Xml.Serialization;

namespace Sysabex.WorkBox.Utilities.WBInterface
{

    /// <summary>
    /// WBInterface base class
    /// Base class of all Sysabex.WorkBox interface objects
    /// </summary>
    public abstract class WBInterfaceBase : IXmlSerializable
    {
        /// <summary>
        /// Error message that should be used when catching an exception that occured during
        /// parsing of an XML portion
        /// </summary>
        protected readonly string ParseExceptionString = "Cannot parse XML string. To access the parsed XML, please refer to the exception's XmlResource property.";

        /// <summary>
        /// This default applies to objects that were built rather than read. ReadXml replaces it
        /// with the Version attribute when one is present.
        /// </summary>
        private string _version = "2.3.0.1190";
        /// <summary>
        /// Gets the Sysabex.WorkBox version used to serialize the object
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            protected set
            {
                _version = value;
            }
        }

        /// <summary>
        /// WBInterfaceBase constructor
        /// </summary>
        public WBInterfaceBase()
        {
        }

        /// <summary>
        /// Initializes properties to their default values (empty when possible)
        /// </summary>
        protected abstract void _initializeDefaults();


        /// <summary>
        /// Derived classes implement the IXmlSerializable members and set Version while reading.
        /// </summary>
        public abstract System.Xml.Schema.XmlSchema GetSchema();

        public abstract void ReadXml(System.Xml.XmlReader reader);

        public abstract void WriteXml(System.Xml.XmlWriter writer);

    }
}
