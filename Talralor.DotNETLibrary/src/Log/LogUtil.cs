/*
 * Builds a logger name from a required base name and an optional context, putting the cleaned
 * context in square brackets after the name.
 */
using System.Text.RegularExpressions;
using System;

namespace Talralor.DotNETLibrary.Log
{
    public static class LogUtil
    {
        public static string CreateLoggerName(string name, string context)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name", "The logger name must not be null");
            }
            if (string.IsNullOrWhiteSpace(context))
            {
                return name;
            }
            // Tabs, carriage returns, line feeds, square brackets and dots become spaces, so name
            // "Io" with context "port.3" gives "Io[port 3]".
            var re = new Regex("[\t\r\n\\[\\].]");
            context = re.Replace(context, " ");
            context = context.Trim();
            if (string.IsNullOrWhiteSpace(context))
            {
                return name;
            }
            return name + "[" + context + "]";
        }
    }
}
