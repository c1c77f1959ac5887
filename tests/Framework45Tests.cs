/*
 * Checks Sysabex.Framework45's helpers. It covers exception formatting through the factory and its
 * ExceptionCreated event, enum defaults and flags, the static cache, XML and whitespace string
 * helpers, and the reported runtime version.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Sysabex.Framework45;
using Sysabex.Framework45.Extensions;
using Xunit;

namespace Sysabex.Tests
{
    /// <summary>
    /// None is listed before Zero, yet its value is 5; the test shows Default returns None, not the
    /// zero value.
    /// </summary>
    public enum Outcome { Timeout = 3, None = 5, Zero = 0 }
    [Flags] public enum Access { Read = 1, Write = 2, ReadWrite = 3 }

    public class Framework45Tests
    {
        private class Cache : SimpleCacheContainer<string, int> { }

        [Fact]
        public void Helpers_FormatExceptionsEnumsCacheAndXml()
        {
            var factory = new DPExceptionFactory<Outcome, int>();
            DPException<Outcome, int> seen = null;
            factory.ExceptionCreated += (s, e) => seen = e;
            var ex = factory.Create("x {0}", Outcome.Timeout, 7, "y");
            Assert.Same(ex, seen);
            // Worked example: type Timeout, the text "x {0}" formatted with "y", and the value 7
            // give ")-: Timeout Exception - x y. Exception value is 7."
            Assert.Equal(")-: Timeout Exception - x y. Exception value is 7.", ex.Message);
            Assert.Equal(Outcome.None, factory.Create("plain").Type);

            Assert.Equal(Outcome.None, EnumUtility.Default<Outcome>());
            Assert.Equal(new List<Access> { Access.Read }, EnumUtility.GetFlags(Access.Read));

            // The dictionary is static, so disposing any new Cache instance empties the entries
            // set through the type.
            Cache.ChachedDictionary["a"] = 1;
            new Cache().Dispose();
            Assert.Empty(Cache.ChachedDictionary);

            Assert.Equal("a &amp; b &lt;&amp;&gt; &quot;", "a & b <&amp;> \"".EncodeForXml());
            Assert.Equal("ab", "\ta\r\nb ".RemoveWhiteSpaces());
            var x = XElement.Parse("<r a='1'><s b='2'>t</s></r>");
            Assert.Equal("t", x.GetSubNodeValue("s"));
            Assert.Equal("2", x.GetSubNodeAttributeValue("s", "b"));
            Assert.Equal("1", x.GetAttributeValue("a"));
            Assert.Equal("0.9.0.92", Sysabex.Framework45.Version.Version.RuntimeVersion);
        }

        [Fact]
        public void Message_StaysUnformattedWhenArgumentsAreMissing()
        {
            // Two placeholders with one argument fail the check, so the message below keeps its
            // text unformatted and also omits the value sentence.
            Assert.False("{0} {1}".CheckParameters(new object[] { 1 }));
            var ex = new DPExceptionFactory<Outcome, int>().Create("need {0} {1}", Outcome.Timeout, (object)"only");
            Assert.Equal(")-: Timeout Exception - need {0} {1}", ex.Message);
        }
    }
}
