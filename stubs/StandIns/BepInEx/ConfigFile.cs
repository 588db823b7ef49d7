/*
 * Stand-in for BepInEx's config file, doing the real work. The file is read once when it is
 * opened; Bind returns the value it holds for that [Section] and Key, or else the default, and
 * writes the file back with every bound entry and its description, so a user can edit it before
 * the next start. Setting an entry's Value while the game runs writes the file too. A ranged
 * entry clamps a value outside its range to the nearest bound, both from the file and when set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    /// <summary>The values the file held when it was opened, by section and key.</summary>
    private readonly Dictionary<(string Section, string Key), string> _fromFile = new();
    private readonly List<ConfigEntryBase> _entries = new();

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        if (!File.Exists(configPath)) return;

        string section = "";
        foreach (string raw in File.ReadAllLines(configPath))
        {
            string line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line[1..^1].Trim();
                continue;
            }
            int eq = line.IndexOf('=');
            if (line.StartsWith("#") || eq <= 0) continue;
            _fromFile[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
        }
    }

    public string ConfigFilePath { get; }

    /// <summary>The bound entry under that section and key.</summary>
    public ConfigEntryBase this[string section, string key] =>
        _entries.Find(e => e.Section == section && e.Key == key)
        ?? throw new KeyNotFoundException($"no setting {section}.{key}");

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
        _entries.Add(entry);
        if (_fromFile.TryGetValue((section, key), out string text))
        {
            // Setting the value writes the file; a value the file holds in the wrong form keeps
            // the default.
            try
            {
                entry.SetSerializedValue(text);
                return entry;
            }
            catch (FormatException) { }
        }
        Save();
        return entry;
    }

    /// <summary>Writes every bound entry, grouped by section in the order they were bound.</summary>
    public void Save()
    {
        var text = new StringBuilder();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
        {
            text.Append('[').Append(section.Key).Append("]\n\n");
            foreach (ConfigEntryBase entry in section)
            {
                text.Append("## ").Append(entry.Description.Description).Append('\n');
                text.Append("# Default value: ").Append(ConfigEntryBase.Serialize(entry.DefaultValue)).Append('\n');
                if (entry.Description.AcceptableValues != null)
                    text.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                text.Append(entry.Key).Append(" = ").Append(ConfigEntryBase.Serialize(entry.BoxedValue)).Append("\n\n");
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
    {
        ConfigFile = configFile;
        Section = section;
        Key = key;
        Description = description;
    }

    public ConfigFile ConfigFile { get; }
    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }
    public abstract Type SettingType { get; }
    public abstract object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    /// <summary>Sets the value from its text form; text that is not a value of this type throws FormatException.</summary>
    public void SetSerializedValue(string value) =>
        BoxedValue = Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);

    internal static string Serialize(object value) =>
        value is bool on ? (on ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
        : base(configFile, section, key, description)
    {
        _value = defaultValue;
        DefaultValue = defaultValue;
    }

    public override Type SettingType => typeof(T);
    public override object DefaultValue { get; }
    public override object BoxedValue { get => Value; set => Value = (T)value; }

    public T Value
    {
        get => _value;
        set
        {
            _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
            ConfigFile.Save();
        }
    }
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    /// <summary>A value outside the range becomes the nearest bound.</summary>
    public override object Clamp(object value)
    {
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        if (MinValue.CompareTo(value) > 0) return MinValue;
        return value;
    }

    public override string ToDescriptionString() =>
        FormattableString.Invariant($"# Acceptable value range: From {MinValue} to {MaxValue}");
}
