/*
 * Reads an INI file: the section names in file order, and one key's value of a section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BoxUser.Business
{
    public class OperateIniFile
    {
        /// <summary>
        /// 读取所有节名
        /// </summary>
        public static List<string> ReadSections(string iniFilePath)
        {
            List<string> sections = new List<string>();
            foreach (string line in File.ReadAllLines(iniFilePath, Encoding.Default))
            {
                string tline = line.Trim();
                if (tline.StartsWith("[") && tline.EndsWith("]"))
                {
                    sections.Add(tline.Substring(1, tline.Length - 2).Trim());
                }
            }
            return sections;
        }

        /// <summary>
        /// 读取节中的键值，没有时返回空字符串
        /// </summary>
        public static string ReadIniData(string section, string key, string iniFilePath)
        {
            string current = null;
            foreach (string line in File.ReadAllLines(iniFilePath, Encoding.Default))
            {
                string tline = line.Trim();
                if (tline.StartsWith("[") && tline.EndsWith("]"))
                {
                    current = tline.Substring(1, tline.Length - 2).Trim();
                    continue;
                }
                int eq = tline.IndexOf('=');
                if (current == section && eq > 0 && tline.Substring(0, eq).Trim() == key)
                {
                    return tline.Substring(eq + 1).Trim();
                }
            }
            return "";
        }
    }
}
