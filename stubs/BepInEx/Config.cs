// Stand-in for the BepInEx loader's settings file: not the real loader. A setting is read from
// "key = value" under its "[section]" in the plug-in's .cfg file, else it takes its default; a value
// outside the description's acceptable range is clamped into it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public class ConfigFile
{
    readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    public ConfigFile(string configPath)
    {
        if (!File.Exists(configPath))
            return;
        string section = "";
        foreach (string raw in File.ReadAllLines(configPath))
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2).Trim();
            else if (!line.StartsWith("#") && line.Contains('='))
            {
                int eq = line.IndexOf('=');
                _values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// Unlike BepInEx, whose Bind saves the settings file with each bound entry, this stub writes
    /// nothing back to the file.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        object value = defaultValue;
        if (_values.TryGetValue(section + "\n" + key, out string text))
            value = System.Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        if (configDescription.AcceptableValues != null)
            value = configDescription.AcceptableValues.Clamp(value);
        return new ConfigEntry<T> { Value = (T)value };
    }
}

public class ConfigEntry<T>
{
    /// <summary>
    /// Unlike BepInEx, whose setter clamps to the acceptable range and raises SettingChanged, this
    /// setter does neither.
    /// </summary>
    public T Value { get; set; }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => AcceptableValues = acceptableValues;

    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : System.IComparable
{
    readonly T _min, _max;

    public AcceptableValueRange(T minValue, T maxValue)
    {
        _min = minValue;
        _max = maxValue;
    }

    public override object Clamp(object value)
    {
        if (_min.CompareTo(value) > 0)
            return _min;
        if (_max.CompareTo(value) < 0)
            return _max;
        return value;
    }
}
