/*
 * Checks the XML serialization of workflow action objects from two namespaces, aliased Iface and
 * Info, through XmlSerializer round trips made by Write and Read. The Iface tests also cover
 * schema publishing, reading elements out of order, rejecting an unknown type name, and reading a
 * collection under the tr-TR culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Sysabex.WorkBox.Utilities;
using Iface = Sysabex.WorkBox.Utilities.WBInterface;
using Info = Sysabex.WorkBox.Utilities.WBInfo;
using Xunit;

namespace Sysabex.Tests
{
    public class WorkBoxUtilitiesTests
    {
        /// <summary>
        /// Serializes through a StringWriter, so the declaration names UTF-16, and Read parses that
        /// same string back.
        /// </summary>
        internal static string Write<T>(T value)
        {
            var sw = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(sw, value);
            return sw.ToString();
        }

        internal static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        private static Iface.WBActionInfo Action()
        {
            var p = new Iface.WBActionParameter { LCID = 1033, InternalName = "Count", Title = "Count", Type = WBVariableType.Int };
            p.Value = 1234;
            var action = new Iface.WBActionInfo { Name = "Approve", Title = "Step: Approve", WorkflowInstanceId = Guid.NewGuid() };
            action.Parameters.Add(p);
            return action;
        }

        [Fact]
        public void WBInterface_RoundTripsAndPublishesSchemas()
        {
            var action = Action();
            var back = Read<Iface.WBActionInfo>(Write(action));
            Assert.Equal("Approve", back.Name);
            // The test expects ShortTitle to come out as 'Approve' for the title 'Step: Approve'.
            Assert.Equal("Approve", back.ShortTitle);
            Assert.Equal(action.WorkflowInstanceId, back.WorkflowInstanceId);
            // Parameters can be indexed by internal name, as here, and by position, as in the next
            // test.
            Assert.Equal(1234, back.Parameters["Count"].Value);

            var set = new XmlSchemaSet();
            // GetWBSchema adds the type's schema to the set and returns a type named
            // WBActionInfo_Type. Compile then checks the added schemas together.
            Assert.Equal("WBActionInfo_Type", Iface.WBActionInfo.GetWBSchema(set).Name);
            set.Compile();
            Assert.True(set.Count > 0);
        }

        [Fact]
        public void WBInterface_ReadsElementsInAnyOrderAndRejectsBadValues()
        {
            var xml = Write(Action());
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var parameter = doc.GetElementsByTagName("Value")[0].ParentNode;
            // AppendChild moves the parameter's first child to its end, so its elements are read
            // in a different order than they were written.
            parameter.AppendChild(parameter.FirstChild);
            var back = Read<Iface.WBActionInfo>(doc.OuterXml);
            Assert.Equal(1234, back.Parameters[0].Value);

            // Introduces an unknown variable type name. XmlSerializer wraps the reader's own
            // exception, so the test checks the inner one.
            var bad = xml.Replace("<Type>Int</Type>", "<Type>Number</Type>");
            var ex = Assert.Throws<InvalidOperationException>(() => Read<Iface.WBActionInfo>(bad));
            Assert.IsType<WBXmlDeserializationException>(ex.InnerException);
        }

        [Fact]
        public void WBInterface_ReadsCollectionsUnderAnyCulture()
        {
            var actions = new Iface.WBActionInfoCollection();
            actions.Add(Action());
            actions.Add(Action());
            var culture = Thread.CurrentThread.CurrentCulture;
            // tr-TR pairs 'i' and 'I' differently from English, which is a well-known cause of
            // culture-dependent string comparison failures.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal(2, Read<Iface.WBActionInfoCollection>(Write(actions)).Count);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void WBInfo_RoundTrips()
        {
            var p = new Info.WBActionParameter { LCID = 1033, InternalName = "Due", Type = WBVariableType.Bool };
            p.Value = true;
            var action = new Info.WBActionInfo { Name = "Review", Title = "Review", WorkflowInstanceId = Guid.NewGuid() };
            action.Parameters.Add(p);
            var back = Read<Info.WBActionInfo>(Write(action));
            Assert.Equal("Review", back.Name);
            Assert.Equal(action.WorkflowInstanceId, back.WorkflowInstanceId);
            // The bool parameter comes back as a boxed true.
            Assert.Equal(true, back.Parameters[0].Value);
        }
    }
}
