// A stand-in for the script host's INI settings (GTA.ScriptSettings): real INI work with [sections].
// A missing file loads empty and Save creates it; the file's other lines are kept as they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GTA
{
    public sealed class ScriptSettings
    {
        private readonly string path;
        private readonly List<string> lines;

        private ScriptSettings(string path, List<string> lines)
        {
            this.path = path;
            this.lines = lines;
        }

        public static ScriptSettings Load(string path)
        {
            return new ScriptSettings(path, File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>());
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            int index = Find(section, name, out _);
            if (index < 0)
            {
                return defaultValue;
            }
            string text = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            string line = name + " = " + Convert.ToString(value, CultureInfo.InvariantCulture);
            int index = Find(section, name, out int sectionEnd);
            if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, line);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
        }

        public void Save()
        {
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The line of name in [section], or -1; sectionEnd is where a new key of the section goes (after its
        /// last non-blank line), or -1 when there is no such section.
        /// </summary>
        private int Find(string section, string name, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
                if (inSection && line.Length > 0)
                {
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
