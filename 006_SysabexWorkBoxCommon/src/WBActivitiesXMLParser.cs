/*
 * Loads an activity-definition XML file from a fixed folder under Program Files and replaces its
 * "$Resources:file,key;" placeholders with strings for the current SharePoint web's locale. It
 * keeps the result parsed in memory. The three lookup methods query that document by XPath and
 * swallow any failure, such as a missing activity, parameter or attribute, returning an empty
 * string instead. GetActivityParameterType then hands that string to
 * WBVariableTypeHelper.ParseFromXaml, so an empty string becomes WBVariableType.String. The
 * constructor reads SPContext.Current.Web.Locale, so it needs a current SharePoint context.
 * LocalizeXml is static and works on any string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Microsoft.SharePoint;
using System.Resources;

namespace Sysabex.WorkBox.Common
{
    public sealed class WBActivitiesXMLParser
    {
        /// <summary>
        /// Set once by the constructor; assigning it later does not reload or reparse anything.
        /// </summary>
        string _ActivitesXmlPath;
        public string ActivitesXmlPath
        {
            get
            {
                return _ActivitesXmlPath;
            }
            set
            {
                _ActivitesXmlPath = value;
            }
        }

        /// <summary>
        /// Holds the text after localization; ActivitiesXmlDocument is parsed from it only in the
        /// constructor, so changing it afterwards does not change query results.
        /// </summary>
        string _ActivitiesXmlContent;
        public string ActivitiesXmlContent
        {
            get
            {
                return _ActivitiesXmlContent;
            }
            set
            {
                _ActivitiesXmlContent = value;
            }
        }

        XmlDocument ActivitiesXmlDocument;


        public WBActivitiesXMLParser()
        {
            string generalProgramsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string basePath = generalProgramsPath + @"\Sysabex\WorkBox\Activities\";
            string filePath = basePath + "Activities.xml";
            ActivitesXmlPath = filePath;
            // Not caught: a missing or unreadable file makes the constructor throw.
            string content = File.ReadAllText(ActivitesXmlPath, System.Text.Encoding.UTF8);
            // Localization works on raw text, so it has to run before LoadXml; resource files are
            // looked up in the same folder as Activities.xml.
            content = LocalizeXml(content, basePath, SPContext.Current.Web.Locale);
            ActivitiesXmlContent = content;
            ActivitiesXmlDocument = new XmlDocument();
            ActivitiesXmlDocument.LoadXml(ActivitiesXmlContent);
        }

        public string GetActivityAttributeValue(string activityName, string attributeName)
        {
            string result = String.Empty;
            try
            {
                // If no activity has that Name, activityNode is null and the next line throws; the
                // catch then leaves result as "". A missing attribute ends the same way.
                XmlNode activityNode = ActivitiesXmlDocument.SelectSingleNode("/Activities/Activity[@Name='" + activityName + "']");
                result = activityNode.Attributes[attributeName].Value;
            }
#pragma warning disable 0168
            catch
#pragma warning restore 0168
            {
            }
            return result;
        }

        public string GetActivityParameterAttribute(string activityName, string parameterName, string attributeName)
        {
            string result = String.Empty;
            try
            {
                // Same lookup as GetActivityAttributeValue, one level deeper: Activity, then
                // Parameters, then the Parameter with the given Name.
                XmlNode activityNode = ActivitiesXmlDocument.SelectSingleNode("/Activities/Activity[@Name='" + activityName + "']/Parameters/Parameter[@Name='" + parameterName + "']");
                result = activityNode.Attributes[attributeName].Value;
            }
#pragma warning disable 0168
            catch
#pragma warning restore 0168
            {
            }
            return result;
        }

        public WBVariableType GetActivityParameterType(string activityName, string parameterName)
        {
            string typeString = String.Empty;
            try
            {
                XmlNode activityNode = ActivitiesXmlDocument.SelectSingleNode("/Activities/Activity[@Name='" + activityName + "']/Parameters/Parameter[@Name='" + parameterName + "']");
                typeString = activityNode.Attributes["Type"].Value;
            }
#pragma warning disable 0168
            catch
#pragma warning restore 0168
            {
            }

            // An empty typeString, from a missing node or Type attribute, falls to ParseFromXaml's
            // default branch and yields WBVariableType.String.
            WBVariableType result = WBVariableTypeHelper.ParseFromXaml(typeString);

            return result;

        }

        /// <summary>
        /// Loops over the text. Each pass finds the first "$Resources: after a double quote and
        /// resolves it, then replaces every copy of that placeholder, so the next pass finds a
        /// later one.
        /// </summary>
        public static string LocalizeXml(string xmlToLocalize, string resourcesPath, System.Globalization.CultureInfo ci)
        {
            Dictionary<string, ResourceManager> cache = new Dictionary<string, ResourceManager>();
            bool shouldContinue = true;
            try
            {
                while (shouldContinue)
                {
                    int start = xmlToLocalize.IndexOf("\"$Resources:");
                    if (start < 0)
                    {
                        shouldContinue = false;
                        continue;
                    }
                    // With no comma after the placeholder, end is -1 and the next IndexOf throws;
                    // the outer catch then stops the loop and returns the text with the remaining
                    // placeholders untouched.
                    int end = xmlToLocalize.IndexOf(",", start);

                    int keyEnd = xmlToLocalize.IndexOf("\"", end);

                    string fileName = xmlToLocalize.Substring(
                        start + "\"$Resources:".Length,
                        end - (start + "\"$Resources:".Length));
                    // The key drops the last character before the closing quote. For
                    // "$Resources:act,Name;" the values are fileName "act", keyName "Name" and
                    // wholeEntry $Resources:act,Name; (without the quotes).
                    string keyName = xmlToLocalize.Substring(
                        end + 1,
                        keyEnd - 1 - (end + 1)
                        );

                    string wholeEntry = xmlToLocalize.Substring(start + 1, keyEnd - (start + 1));


                    ResourceManager rm = null;
                    try
                    {
                        // A KeyNotFoundException here means the file name has not been seen yet.
                        // In that case one file-based manager is created for it, reading
                        // .resources files from resourcesPath, and cached for later placeholders.
                        rm = cache[fileName];
                    }
                    catch
                    {
                        rm = ResourceManager.CreateFileBasedResourceManager(fileName, resourcesPath, null);
                        cache.Add(fileName, rm);
                    }
                    // A missing key, a null result or a failed lookup all put the literal text
                    // "Error" in place of the placeholder.
                    string r = "Error";
                    try
                    {
                        r = rm.GetString(keyName, ci);
                    }
                    catch
                    {
                        r = "Error";
                    }

                    if (r == null)
                    {
                        r = "Error";
                    }

                    // Double quotes in the resource string become single quotes so the value
                    // cannot close the surrounding XML attribute.
                    r = r.Replace("\"", "'");

                    xmlToLocalize = xmlToLocalize.Replace(wholeEntry, r);
                }
            }
            catch
            {
            }

            try
            {
                // Releases each cached manager's resource sets so the .resources files are not
                // held after the call returns.
                foreach (KeyValuePair<String, ResourceManager> pair in cache)
                {
                    ResourceManager rm = pair.Value;
                    rm.ReleaseAllResources();
                }
            }
            catch
            {
            }

            return xmlToLocalize;
        }
    }
}
