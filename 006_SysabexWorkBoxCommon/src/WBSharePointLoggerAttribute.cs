using System;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Sygnatura klasy jako loggera
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class WBSharePointLoggerAttribute : Attribute
    {
        /// <summary>
        /// Najniższy poziom logowania
        /// </summary>
        private WBLogLevel _MinimalLevel;
        /// <summary>
        /// Źródło logowania - w jakiej klasie worfklowactions się logujemy
        /// </summary>
        private WBLogSource _Source;
        /// <summary>
        /// Produkt - w naszym przypadku worfklowactions
        /// </summary>
        private String _Product;

        /// <summary>
        /// Ikonka w logu
        /// </summary>
        private String _Image;

        /// <summary>
        /// Najniższy poziom logowania do SharePoint
        /// </summary>
        public WBLogLevel MinimalLevel
        {
            get
            {
                return _MinimalLevel;
            }
            set
            {
                _MinimalLevel = value;
            }
        }

        /// <summary>
        /// Sharepoint log target
        /// </summary>
        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                _Product = value;
            }
        }

        /// <summary>
        /// Workflow actions internal log target
        /// </summary>
        public WBLogSource Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
            }
        }

        /// <summary>
        /// Ikonka w logu
        /// </summary>
        public String Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="s">Źródło formatki, gdzie się logujemy</param>
        /// <param name="minimalLevel">Najniższy poziom logowania</param>
        /// <param name="image">Ikonka w logu</param>
        public WBSharePointLoggerAttribute(WBLogSource s, WBLogLevel minimalLevel, String image)
        {
            // MinimalLevel is later read by reflection and its name parsed with NLog
            // LogLevel.FromString, after WBLogger maps WorkBox-only level names to NLog ones.
            MinimalLevel = minimalLevel;
            // Product is always fixed here; only source, level and image vary between logged
            // classes.
            Product = "WorkBox";
            // Source and Image are copied unchanged into the SharePoint log target when the logger
            // for the decorated class is built.
            Source = s;
            Image = image;
        }
    }
}
