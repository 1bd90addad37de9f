/*
 * Reads the INI files that describe PLC models: the names of all sections, and one key's value in
 * a section. Text is read in the system's ANSI code page, as INI files are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BoxUser.Business
{
    public static class OperateIniFile
    {
        /// <summary>
        /// The value of key in section, "" when either is missing.
        /// </summary>
        public static string ReadIniData(string section, string key, string iniFilePath)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(iniFilePath, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// The section names in file order.
        /// </summary>
        public static List<string> ReadSections(string iniFilePath)
        {
            List<string> sections = new List<string>();
            foreach (string raw in File.ReadAllLines(iniFilePath, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    sections.Add(line.Substring(1, line.Length - 2).Trim());
            }
            return sections;
        }
    }
}
