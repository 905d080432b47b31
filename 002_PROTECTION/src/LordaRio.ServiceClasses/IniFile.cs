using System;
using System.Collections.Generic;
using System.IO;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// An INI file written as the Windows profile functions write it: a null key removes the section, a null value the key.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            var lines = new List<string>(File.Exists(_path) ? File.ReadAllLines(_path) : new string[0]);
            int start = lines.FindIndex(l => IsSection(l, section));
            int end = start < 0 ? -1 : lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
            if (end < 0)
            {
                end = lines.Count;
            }

            if (key == null)
            {
                if (start >= 0)
                {
                    lines.RemoveRange(start, end - start);
                }
            }
            else
            {
                if (start < 0)
                {
                    lines.Add("[" + section + "]");
                    start = lines.Count - 1;
                    end = lines.Count;
                }

                int at = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
                if (at >= 0)
                {
                    lines.RemoveAt(at);
                    end--;
                }
                if (value != null)
                {
                    lines.Insert(at >= 0 ? at : end, key + "=" + value);
                }
            }

            string dir = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllLines(_path, lines.ToArray());
        }

        private static bool IsSection(string line, string section)
        {
            string l = line.Trim();
            return l.StartsWith("[") && l.EndsWith("]") && l.Substring(1, l.Length - 2).Equals(section, StringComparison.OrdinalIgnoreCase);
        }
    }
}
