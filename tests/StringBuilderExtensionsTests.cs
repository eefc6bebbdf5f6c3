/*
 * Checks AppendMSIProperty: each call adds a space and NAME="value", doubling inner quotes and
 * writing null as ""; a blank name throws ArgumentNullException.
 */
using System;
using System.Text;
using ELLEDEX.Monitor.Addons.Webroot.Extensions;
using Xunit;

namespace Security.Tests
{
    public class StringBuilderExtensionsTests
    {
        [Fact]
        public void AppendMSIPropertyQuotesTheValueAndRejectsABlankName()
        {
            var builder = new StringBuilder("/i").AppendMSIProperty("A", "x\"y").AppendMSIProperty("B", null);

            Assert.Equal("/i A=\"x\"\"y\" B=\"\"", builder.ToString());
            Assert.Throws<ArgumentNullException>(() => builder.AppendMSIProperty(" ", "v"));
        }
    }
}
