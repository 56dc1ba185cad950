// Stand-in for BepInEx, the plugin loader: plugin attribute and base class, settings file, log and chainloader.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// Version is dropped in this stub, while BepInEx keeps it as the plugin's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile("BepInEx/config/" + info.GUID + ".cfg", Logger);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogMessage(object data) => Log("Message", data);

        /// <summary>
        /// Writes straight to the console; BepInEx instead passes each entry to its log listeners.
        /// </summary>
        internal void Log(string level, object data) => Console.WriteLine("[{0}:{1}] {2}", level, sourceName, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; internal set; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly ManualLogSource logger;
        // Values read from the file, and the lines of the settings bound so far.
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<string> lines = new List<string>();
        private string section;

        internal ConfigFile(string path, ManualLogSource logger)
        {
            this.path = path;
            this.logger = logger;
            string current = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    current = line.Trim().Trim('[', ']');
                }
                else if (equals > 0 && !line.StartsWith("#"))
                {
                    read[current + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (read.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    logger.Log("Warning", key + " = " + text + " is not a " + typeof(T).Name + "; the default " + defaultValue + " is used");
                }
            }
            if (section != this.section)
            {
                lines.Add("[" + (this.section = section) + "]");
            }
            // Only the description and "key = value" are written; BepInEx also writes the
            // setting's type and default value as comments.
            lines.AddRange(new[] { "", "## " + description, key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture) });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return entry;
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Creates each plugin in an assembly and calls its Awake, as Unity does for a new component.
        public static void LoadPlugin(string path)
        {
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin), false))
                {
                    object plugin = Activator.CreateInstance(type);
                    type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
                }
            }
        }
    }
}
