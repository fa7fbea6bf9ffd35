// Stand-in for BepInEx (the plug-in loader): the plug-in's base class and attributes, its config file and its log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1 }
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Setting Value only stores it here; in BepInEx it raises SettingChanged and saves the file.
    /// </summary>
    public class ConfigEntry<T> { public T Value { get; set; } }

    /// [Section] and `Key = Value` lines under their descriptions; a value already in the file wins over the default.
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        readonly List<(string section, string key, string description, Func<object> value)> bound = new List<(string, string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#")) saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Only Enum.Parse reads a saved value here, so only enum settings load from the file;
            // BepInEx converts the text by the setting's type.
            var entry = new ConfigEntry<T> { Value = saved.TryGetValue((section, key), out string s) ? (T)Enum.Parse(typeof(T), s) : defaultValue };
            bound.Add((section, key, description, () => entry.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(b => b.section).SelectMany(g =>
                new[] { "[" + g.Key + "]", "" }.Concat(g.SelectMany(b => new[] { "## " + b.description, b.key + " = " + b.value(), "" }))));
            return entry;
        }
    }
}
