using System;
using System.Text;

using Microsoft.SharePoint;
using System.Xml;

namespace Sysabex.WorkBox.Common 
{
    /// <summary>
    /// Wraps a workflow definition stored as a UTF-8 XML file; setters write the whole document
    /// back to the file at once.
    /// </summary>
    public sealed class WorkBoxData
    {
        private XmlDocument xmlDoc;
        private SPFile workBoxWorkflow;

        public WorkBoxData(SPFile _file)
        {
            this.workBoxWorkflow = _file;

            string xml = string.Empty;
            // The file is read and parsed once here; later edits to the stored file are not seen
            // by this instance.
            byte[] arrByte = this.workBoxWorkflow.OpenBinary();
            xml = Encoding.UTF8.GetString(arrByte).TrimStart('\uFEFF');

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
        }

        /// <summary>
        /// Requires a /Workflow/ColumnInternalName node; the change is saved to the file
        /// immediately.
        /// </summary>
        public void SetColumnInternalName(string columnInternalName)
        {
            XmlNode node = xmlDoc.SelectSingleNode("/Workflow/ColumnInternalName");
            node.InnerText = columnInternalName;

            workBoxWorkflow.SaveBinary(Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
            workBoxWorkflow.Update();
        }

        public string GetColumnInternalname()
        {
            XmlNode node = xmlDoc.SelectSingleNode("/Workflow/ColumnInternalName");
            return node.InnerText;
        }

        public string Description
        {
            get 
            {
                // Returns an empty string when the Description node is absent.
                string description = string.Empty;
                try
                {
                    XmlNode node = xmlDoc.SelectSingleNode("/Workflow/Description");
                    description = node.InnerText;
                }
                catch {}

                return description;
            }
            set 
            {
                // Requires a /Workflow/Description node; every set rewrites and updates the whole
                // file.
                XmlNode node = xmlDoc.SelectSingleNode("/Workflow/Description");
                node.InnerText = value;
          
                workBoxWorkflow.SaveBinary(Encoding.UTF8.GetBytes(xmlDoc.OuterXml));
                workBoxWorkflow.Update();
            }
        }
    }

    #region WBMailLoggerAttribute

    /// <summary>
    /// Provides attribute for defining log targets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class WBMailLoggerAttribute : Attribute
    {
        #region Properties

        private string _Author;
        private WBLogSource _Source;
        private WBLogLevel _MinimalLevel;

        /// <summary>
        /// Gets or sets the "source" for log
        /// </summary>
        public WBLogSource Source
        {
            get { return _Source; }
            set { this._Source = value; }
        }

        /// <summary>
        /// Gets or sets the author of log
        /// </summary>
        public String Author
        {
            get { return _Author; }
            set { this._Author = value; }
        }

        /// <summary>
        /// Gets or sets the minimal log level
        /// </summary>
        public WBLogLevel MinimalLevel
        {
            get { return _MinimalLevel; }
            set { this._MinimalLevel = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WBMailLoggerAttribute"/> class.
        /// </summary>
        /// <param name="author">Author of mail log.</param>
        /// <param name="logSource">LogSource.</param>
        /// <param name="minimalLevel">Minimal log level.</param>
        public WBMailLoggerAttribute(String author, WBLogSource logSource, WBLogLevel minimalLevel)
        {
            this.Author = author;
            this.Source = logSource;
            this.MinimalLevel = minimalLevel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WBMailLoggerAttribute"/> class that mails
        /// errors and worse.
        /// </summary>
        public WBMailLoggerAttribute(String author, WBLogSource logSource)
            : this(author, logSource, WBLogLevel.Error)
        {
        }
        #endregion
    }
    #endregion
}
