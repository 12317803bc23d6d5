// Stand-in for the BepInEx loader and its config file: the members that are called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here, while BepInEx's BepInPlugin keeps them as properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Config = new ConfigFile(Path.GetFullPath($"BepInEx/config/{Info.Metadata.GUID}.cfg"));
        }

        public PluginInfo Info { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> values = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configFilePath)
        {
            ConfigFilePath = configFilePath;
            Read();
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Each Bind here makes a new entry that replaces any earlier one for the same section and
        /// key, and it ignores the description. BepInEx instead returns the entry already bound and
        /// writes the description into the file as a comment.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Definition = new ConfigDefinition { Section = section, Key = key }, Value = defaultValue };
            if (values.TryGetValue((section, key), out string text))
                entry.SetSerialized(text);
            entries[(section, key)] = entry;
            values[(section, key)] = Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, values.GroupBy(v => v.Key.Section)
                .SelectMany(s => s.Select(v => $"{v.Key.Key} = {v.Value}").Prepend($"[{s.Key}]")));
            return entry;
        }

        public void Reload()
        {
            lock (entries)
            {
                Read();
                foreach (var value in values)
                    if (entries.TryGetValue(value.Key, out var entry))
                        entry.SetSerialized(value.Value);
            }
        }

        private void Read()
        {
            if (!File.Exists(ConfigFilePath))
                return;
            string section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim()))
            {
                var pair = line.Split(new[] { '=' }, 2);
                if (line.StartsWith("["))
                    section = line.Trim('[', ']');
                else if (pair.Length == 2)
                    values[(section, pair[0].Trim())] = pair[1].Trim();
            }
        }
    }

    public class ConfigDefinition
    {
        public string Section { get; internal set; }

        public string Key { get; internal set; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }

        public object BoxedValue { get; protected set; }

        internal abstract void SetSerialized(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public event EventHandler SettingChanged;

        public T Value
        {
            get => (T)BoxedValue;
            set
            {
                if (Equals(BoxedValue, value))
                    return;
                BoxedValue = value;
                SettingChanged?.Invoke(this, new SettingChangedEventArgs { ChangedSetting = this });
            }
        }

        internal override void SetSerialized(string text) => Value = (T)(typeof(T).IsEnum
            ? Enum.Parse(typeof(T), text)
            : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; internal set; }
    }
}
