// Stand-in for the BepInEx plugin loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): the
// plugin attribute, the plugin base class with its logger and config file, config entries saved in
// a plain text file that a player can edit, and a log source that writes to the console.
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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();

            Logger = new ManualLogSource(info.Name);
            // The path is built from the working directory, whereas BepInEx puts the file in the
            // config folder under its own install root.
            Config = new ConfigFile(Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new();

        // Values read from the file by section and key; those no Bind asks for stay in the file.
        readonly Dictionary<(string Section, string Key), string> saved = new();

        public ConfigFile(string configPath)
        {
            path = configPath;

            if (!File.Exists(path))
                return;

            string section = "";

            foreach (string line in File.ReadAllLines(path).Select(x => x.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line[1..^1];
                else if (!line.StartsWith("#") && line.Contains('='))
                    saved[(section, line[..line.IndexOf('=')].Trim())] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Each call makes a new entry, unlike BepInEx, which hands back the entry already
            // bound to the same section and key. Here a repeat Bind finds the file's value already
            // taken and gets the default, and both entries are written.
            ConfigEntry<T> entry = new(this, section, key, defaultValue, configDescription);

            if (saved.Remove((section, key), out string text))
            {
                try
                {
                    entry.value = entry.Held((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                    // A value that does not read as the entry's type falls back to the default.
                }
            }

            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            List<string> lines = new();

            foreach (var section in entries.Select(x => (x.Section, x.Key, x.Text, Comment: x.Comment))
                .Concat(saved.Select(x => (x.Key.Section, x.Key.Key, Text: x.Value, Comment: "")))
                .GroupBy(x => x.Section))
            {
                lines.Add($"[{section.Key}]");

                foreach (var entry in section)
                {
                    lines.Add("");
                    lines.Add(entry.Comment + $"{entry.Key} = {entry.Text}");
                }

                lines.Add("");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal abstract string Text { get; }
        internal abstract string Comment { get; }

        internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        readonly ConfigDescription description;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            this.description = description;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            value = Held(defaultValue);
        }

        public T DefaultValue { get; }

        public T Value
        {
            get => value;
            set
            {
                this.value = Held(value);
                file.Save();
            }
        }

        internal T Held(T candidate) =>
            description?.AcceptableValues is AcceptableValueBase range ? (T)range.Clamp(candidate) : candidate;

        internal override string Text => Write(value);

        /// <summary>
        /// Unlike a BepInEx config file, there is no header, the description takes one # rather
        /// than two, no setting type line is written, and the range reads "min to max" without
        /// "From".
        /// </summary>
        internal override string Comment =>
            (description == null ? "" : $"# {description.Description}\n") +
            $"# Default value: {Write(DefaultValue)}\n" +
            (description?.AcceptableValues is AcceptableValueBase range
                ? $"# Acceptable value range: {range.Describe()}\n"
                : "");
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

        internal abstract string Describe();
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

        internal override object Clamp(object value) =>
            ((T)value).CompareTo(MinValue) < 0 ? MinValue : ((T)value).CompareTo(MaxValue) > 0 ? MaxValue : value;

        internal override string Describe() => $"{ConfigEntryBase.Write(MinValue)} to {ConfigEntryBase.Write(MaxValue)}";
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        void Log(string level, object data) => Console.WriteLine($"[{level,-7}: {SourceName}] {data}");
    }
}
