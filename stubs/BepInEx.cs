// Stand-in for the BepInEx mod loader, which cannot be had here: a small working replacement of the
// members the plug-in calls. A plug-in's log goes to the console, and its settings to
// <config folder>/<GUID>.cfg, read back when a user edited them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        // The host may point this elsewhere before it loads a plug-in.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = this.GetType().GetCustomAttribute<BepInPlugin>();
            this.Logger = new ManualLogSource(info.Name);
            this.Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => this.Log("Info", data);
        public void LogWarning(object data) => this.Log("Warning", data);
        public void LogError(object data) => this.Log("Error", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{this.sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it, unlike BepInEx, where setting a bound entry raises
        /// SettingChanged and saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// The file holds "[Section]" lines, "Key = Value" lines and "#" comments. Values are read once,
    /// when the file is opened; the file is written again only when a bound entry was missing.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> values = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> descriptions = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0)
                    this.Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each Bind builds a new entry, unlike BepInEx, which returns the entry already bound
            // to the same section and key.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            this.descriptions[section + "." + key] = description;

            if (this.Section(section).TryGetValue(key, out string text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // Unreadable text keeps the default, as a fresh file would.
                }
                return entry;
            }

            string written = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
            this.Section(section)[key] = defaultValue is bool ? written.ToLowerInvariant() : written;
            this.Save();
            return entry;
        }

        private Dictionary<string, string> Section(string name)
        {
            if (!this.values.TryGetValue(name, out var section))
                this.values[name] = section = new Dictionary<string, string>();
            return section;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.path));
            var lines = new List<string>();
            foreach (var section in this.values.Where(s => s.Value.Count > 0))
            {
                lines.Add($"[{section.Key}]");
                foreach (var pair in section.Value)
                {
                    if (this.descriptions.TryGetValue(section.Key + "." + pair.Key, out string description))
                        lines.Add("## " + description);
                    lines.Add($"{pair.Key} = {pair.Value}");
                    lines.Add(string.Empty);
                }
            }
            File.WriteAllLines(this.path, lines);
        }
    }
}
