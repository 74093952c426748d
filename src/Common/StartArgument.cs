/*
 * Reads startup words of the form Name=value into its own public properties by reflection, so each
 * property name is also the argument name. GetStartArgument first splits every word into a
 * name-to-value table, then walks the properties, filling each from that table and parsing the int
 * ones as numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// 起動引数 (Name=value, every property's name required)
    /// </summary>
    public class StartArgument
    {
        public string LogFilePath { get; private set; }
        public int LogCount { get; private set; }
        public int LogSize { get; private set; }
        public int LogLevel { get; private set; }
        public string LocalAddress { get; private set; }
        public int LocalPortMin { get; private set; }
        public int LocalPortMax { get; private set; }
        public string GmIPAddoress { get; private set; }
        public int GmPort { get; private set; }
        public string SlapID { get; private set; }
        public string GroupID { get; private set; }

        /// <summary>
        /// 起動引数取得
        /// </summary>
        /// <param name="args">the words to read; the process's command line when null</param>
        /// <returns>false when a word has no '=', a name is missing or a number does not parse</returns>
        public bool GetStartArgument(string[] args = null)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Skip(1) drops the executable path that GetCommandLineArgs puts first, leaving only
            // the real arguments.
            foreach (string arg in args ?? Environment.GetCommandLineArgs().Skip(1).ToArray())
            {
                int separator = arg.IndexOf('=');
                if (separator < 0)
                {
                    return false;
                }
                // Only the first '=' splits the word, so "A=b=c" gives name A and value "b=c"; a
                // name given twice keeps its last value, and names that match no property are
                // ignored.
                values[arg.Substring(0, separator)] = arg.Substring(separator + 1);
            }

            foreach (PropertyInfo property in GetType().GetProperties())
            {
                string value;
                int number = 0;
                bool isNumber = property.PropertyType == typeof(int);
                // A missing name or an int that does not parse returns false at once, so
                // properties handled before the failure keep their new values.
                if (!values.TryGetValue(property.Name, out value) || (isNumber && !int.TryParse(value, out number)))
                {
                    return false;
                }
                // Boxing the number as object lets one SetValue call serve both int and string
                // properties, and reflection reaches the private setters.
                property.SetValue(this, isNumber ? (object)number : value);
            }
            return true;
        }
    }
}
