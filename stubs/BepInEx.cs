// Replacement for the BepInEx loader and its config library (BepInEx, BepInEx.Bootstrap,
// BepInEx.Configuration, BepInEx.Logging), written from the plug-in's calls: plug-in metadata, the
// loaded plug-ins, a plug-in's logger, and config files that keep their entries in a .cfg file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public static class Paths
    {
        // Set by the host: the folder of the plug-ins' .cfg files.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            // A plug-in type without BepInPlugin still gets a config file and a logger named after
            // its type here, whereas BepInEx's plug-in constructor throws for such a type.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (metadata?.GUID ?? GetType().Name) + ".cfg"));
            Logger = new ManualLogSource(metadata?.Name ?? GetType().Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Filled by the host as it loads the plug-ins, by GUID.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) { _sourceName = sourceName; }

        /// <summary>
        /// Writes straight to standard output, where a BepInEx log source hands the message to its
        /// registered log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info : {_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Any section and key text is accepted here, where BepInEx rejects null names and names
        /// holding characters such as '=', brackets, quotes or line breaks.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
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
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public T[] AcceptableValues { get; }

        // A value outside the list falls back to the first one.
        internal override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
    }

    // Values are kept in the file as invariant text, enums by name and colours as "#RRGGBBAA".
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            // Booleans come out as True or False, where BepInEx writes lowercase true and false;
            // strings are written unescaped, where BepInEx escapes backslashes, quotes and line
            // breaks; and any other type gets Convert.ToString instead of an error.
            if (!(value is Color c)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return "#" + string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => Mathf.RoundToInt(Mathf.Clamp(f, 0f, 1f) * 255).ToString("X2")));
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (valueType != typeof(Color)) return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            var hex = value.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8) throw new FormatException("Not a colour: " + value);
            float Channel(int i) => i < hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(Channel(0), Channel(2), Channel(4), Channel(6));
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        internal string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        internal void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = TomlTypeConverter.ConvertToValue(text, SettingType);
            }
            catch (Exception)
            {
                // A text that can't be read keeps the value the entry has.
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            _value = defaultValue;
        }

        // A new value goes through the acceptable values, and the file is saved.
        public T Value
        {
            get => _value;
            set
            {
                // There is no SettingChanged event here, and each real change saves at once, which
                // BepInEx does only while the file's SaveOnConfigSet is on.
                var clamped = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
                if (Equals(_value, clamped)) return;
                _value = clamped;
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _savedValues = new Dictionary<ConfigDefinition, string>();
        private readonly string _path;

        // Opening a file reads the values already saved in it.
        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(_path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(_path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    _savedValues[new ConfigDefinition(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ICollection<ConfigDefinition> Keys => _entries.Select(e => e.Definition).ToList();

        public ConfigEntryBase this[ConfigDefinition key] => _entries.First(e => e.Definition.Equals(key));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            var existing = _entries.FirstOrDefault(e => e.Definition.Equals(definition));
            if (existing != null) return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription ?? new ConfigDescription(""));
            _entries.Add(entry);
            if (_savedValues.TryGetValue(definition, out var text)) entry.SetSerializedValue(text);
            Save();
            return entry;
        }

        // Every entry under its [Section], with its description as a comment.
        public void Save()
        {
            // Saved values whose keys are not bound yet are not written, so they drop out of the
            // file on the first Bind or change, whereas BepInEx keeps such orphaned entries; the
            // type, default and acceptable-value comment lines BepInEx adds are left out too.
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    if (!string.IsNullOrEmpty(entry.Description.Description))
                        text.AppendLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                    text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, text.ToString());
        }
    }
}
