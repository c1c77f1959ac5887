using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace Sysabex.WorkBox.Utilities.WBInterface
{
    /// <summary>
    /// WBInterfaceCollection base class
    /// Base class of all Sysabex.WorkBox collection
    /// </summary>
    public abstract class WBInterfaceCollectionBase<T> : List<T>, IXmlSerializable 
    {
        /// <summary>
        /// Error message that should be used whenc caching an exception that occured during
        /// parsing of an XML portion
        /// </summary>
        protected readonly string ParseExceptionString = "Cannot parse XML string. To access the parsed XML, please refer to the exception's XmlResource property.";

        /// <summary>
        /// This stays empty unless a derived ReadXml sets it from a Version attribute.
        /// </summary>
        private string _version = string.Empty;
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
        /// WBInterfaceCollectionBase constructor
        /// </summary>
        public WBInterfaceCollectionBase()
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
