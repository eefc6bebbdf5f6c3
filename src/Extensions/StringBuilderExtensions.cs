/*
 * Appends MSI command-line properties to a StringBuilder as a space, the name, then the value in
 * double quotes. The public method validates its arguments and passes a single space as the prefix
 * to the private helper, which writes the text.
 */
using System;
using System.Text;

namespace ELLEDEX.Monitor.Addons.Webroot.Extensions
{
    static class StringBuilderExtensions
    {
        public static StringBuilder AppendMSIProperty(this StringBuilder that, String propertyName, String propertyValue)
        {
            if (that == null)
                throw new ArgumentNullException("that", "Invalid string builder.");

            if (String.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("propertyName", "Invalid property name.");

            AppendProperty(that, propertyName, propertyValue, " ");

            return that;
        }

        private static void AppendProperty(StringBuilder builder, String propertyName, String propertyValue, String propertyNamePrefix)
        {
            if (builder == null)
                throw new ArgumentNullException("builder", "Invalid string builder.");

            if (String.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("propertyName", "Invalid property name.");

            builder.Append(propertyNamePrefix ?? "");
            builder.Append(propertyName);
            builder.Append("=\"");
            // Embedded double quotes are doubled so the value stays one quoted token, e.g. value
            // a"b gives GUILIC="a""b"; a null value gives an empty pair of quotes.
            builder.Append((propertyValue ?? "").Replace("\"", "\"\""));
            builder.Append("\"");
        }
    }
}
