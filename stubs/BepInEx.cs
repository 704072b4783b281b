// Stand-in for the BepInEx loader: the plugin base class, its attributes, an in-memory config file
// and a console log. Also the one member of the loader's HarmonyX that Lib.Harmony lacks.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// GUID and Version are dropped here; BepInEx's attribute keeps GUID, Name and a parsed
        /// Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// The id is dropped and never checked; BepInEx keeps it, and its loader skips a plugin
        /// whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + _sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public event EventHandler SettingChanged;

        /// <summary>
        /// Each call returns a new entry at the default, with no file on disk; BepInEx reads the
        /// value from the .cfg file and returns the existing entry when the same section and key
        /// are bound again.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            return new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        internal void OnSettingChanged(object entry)
        {
            SettingChanged?.Invoke(entry, EventArgs.Empty);
        }
    }

    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
        }

        public string Section { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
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

        public override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(MinValue) < 0 ? MinValue : given.CompareTo(MaxValue) > 0 ? MaxValue : given;
        }
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            _file = file;
            _value = defaultValue;
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }

        // Clamped to its range; a change raises the file's SettingChanged.
        public T Value
        {
            get { return _value; }
            set
            {
                if (Description.AcceptableValues != null)
                {
                    value = (T)Description.AcceptableValues.Clamp(value);
                }
                if (Equals(_value, value))
                {
                    return;
                }
                _value = value;
                _file.OnSettingChanged(this);
            }
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        // Unpatches only what this instance's id patched, leaving other plugins' patches alone.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
