// Stand-in for BepInEx, the mod loader: the plugin attributes, BaseUnityPlugin, an in-memory
// config file and the loader. Only what ColorSwap and the example host call.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;

        /// <summary>
        /// Version is ignored here. BepInEx parses it and keeps it on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are dropped here, whereas BepInEx keeps the dependency GUID and flags.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Logger = new ManualLogSource(Info.Metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Creates the plugin; Unity then sends it Awake and Start.
        public static T LoadPlugin<T>() where T : BaseUnityPlugin, new()
        {
            T plugin = new T();
            plugin.SendMessage("Awake");
            plugin.SendMessage("Start");
            return plugin;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + sourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ICollection<ConfigEntryBase> Values => entries.Values;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (!entries.TryGetValue(definition, out ConfigEntryBase entry))
            {
                entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                entries[definition] = entry;
            }
            return (ConfigEntry<T>)entry;
        }

        internal void OnSettingChanged(ConfigEntryBase changedSetting)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(changedSetting));
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }

        // Sets the value from its text, as the mod menu and the config file do.
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile configFile;
        private readonly AcceptableValueBase acceptableValues;
        private T typedValue;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            this.configFile = configFile;
            Definition = definition;
            acceptableValues = description.AcceptableValues;
            typedValue = defaultValue;
        }

        public override void SetSerializedValue(string value)
        {
            // Text that Convert.ChangeType cannot turn into T throws here. BepInEx instead catches
            // the failure and logs a warning.
            Value = (T)Convert.ChangeType(value, typeof(T));
        }

        public T Value
        {
            get => typedValue;
            set
            {
                if (acceptableValues != null) value = (T)acceptableValues.Clamp(value);
                if (Equals(typedValue, value)) return;
                typedValue = value;
                configFile.OnSettingChanged(this);
            }
        }
    }

    public class ConfigDescription
    {
        public AcceptableValueBase AcceptableValues { get; }

        /// <summary>
        /// Only the acceptable values are kept. BepInEx also stores the description text and tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue, maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (minValue.CompareTo(value) > 0) return minValue;
            if (maxValue.CompareTo(value) < 0) return maxValue;
            return value;
        }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        private readonly T[] acceptableValues;

        public AcceptableValueList(params T[] acceptableValues) { this.acceptableValues = acceptableValues; }

        public override object Clamp(object value)
        {
            return Array.IndexOf(acceptableValues, value) >= 0 ? value : acceptableValues[0];
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The changed setting is discarded. BepInEx exposes it as ChangedSetting.
        /// </summary>
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { }
    }
}
