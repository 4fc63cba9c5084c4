/*
 * Reads a key=value settings file into a flat dictionary when constructed, answers typed lookups
 * from it, and writes changes back while keeping the file's other lines. The raw lines are kept
 * next to the dictionary. Save can then rewrite only lines whose key is known and copy every other
 * line unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public class IniHandler
{
    private readonly string filePath;
    /// <summary>
    /// Flat key map. Section headers are not tracked, so a key repeated in several sections keeps
    /// only its last value in the file.
    /// </summary>
    private readonly Dictionary<string, string> settings;
    private List<string> lines;

    public IniHandler(string filePath)
    {
        this.filePath = filePath;
        settings = new Dictionary<string, string>();
        lines = new List<string>();
        LoadSettings();
    }
    private void LoadSettings()
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The specified INI file does not exist.");
        }

        lines = new List<string>(File.ReadAllLines(filePath));

        foreach (var line in lines)
        {
            string trimmedLine = line.Trim();
            // Section headers such as "[x]" have no '=' and are dropped by the next check.
            if (!string.IsNullOrWhiteSpace(trimmedLine) && !trimmedLine.StartsWith(";") && !trimmedLine.StartsWith("#"))
            {
                int separatorIndex = trimmedLine.IndexOf('=');
                // The key must not be empty, so "=x" is ignored. Splitting at the first '=' keeps
                // any later ones in the value: "a = b=c" gives key "a" and value "b=c".
                if (separatorIndex > 0)
                {
                    string key = trimmedLine.Substring(0, separatorIndex).Trim();
                    string value = trimmedLine.Substring(separatorIndex + 1).Trim();
                    settings[key] = value;
                }
            }
        }
    }
    public string GetValue(string key, string defaultValue)
    {
        return settings.ContainsKey(key) ? settings[key] : defaultValue;
    }
    /// <summary>
    /// Only string, int, float and bool are handled. Any other T, a missing key, or text that fails
    /// to parse returns defaultValue. Floats use the invariant culture, so "1.5" reads the same in
    /// every locale.
    /// </summary>
    public T GetValue<T>(string key, T defaultValue)
    {
        if (settings.TryGetValue(key, out string value))
        {
            Type type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)value;
            }
            else if (type == typeof(int))
            {
                if (int.TryParse(value, out int intValue))
                {
                    return (T)(object)intValue;
                }
            }
            else if (type == typeof(float))
            {
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatValue))
                {
                    return (T)(object)floatValue;
                }
            }
            else if (type == typeof(bool))
            {
                if (bool.TryParse(value, out bool boolValue))
                {
                    return (T)(object)boolValue;
                }
            }
        }
        return defaultValue;
    }

    public void SetValue(string key, string value)
    {
        if (settings.ContainsKey(key))
        {
            settings[key] = value;
        }
        else
        {
            settings.Add(key, value);
            // Only a new key is appended as a line. For an existing key only the dictionary
            // changes, and Save rewrites its line.
            lines.Add($"{key}={value}");
        }
    }

    public void Save()
    {
        using (var writer = new StreamWriter(filePath))
        {
            foreach (var line in lines)
            {
                if (!line.Contains("="))
                {
                    writer.WriteLine(line);
                    continue;
                }

                int separatorIndex = line.IndexOf('=');
                string key = line.Substring(0, separatorIndex).Trim();
                // A line whose text before the first '=' is a known key is rewritten as "key =
                // value". Spacing is normalised, and every duplicate line of that key gets the
                // same final value. A comment such as "; a=b" has key "; a", matches nothing and
                // is copied as is.
                if (settings.ContainsKey(key))
                {
                    writer.WriteLine($"{key} = {settings[key]}");
                }
                else
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
