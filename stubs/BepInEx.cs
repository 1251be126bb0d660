// Stand-in for BepInEx: plugin attributes, BaseUnityPlugin with its logger, config file and plugin
// info, a console log source, a ConfigFile that reads and writes the plugin's .cfg under
// BepInEx/config beside the game, and a loader (Chainloader) that starts the plugins of a DLL.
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
		public string GUID { get; }
		public string Name { get; }
		public string Version { get; }
		public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		[Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
		/// <summary>
		/// Both arguments are dropped here, while BepInEx keeps the GUID and flags.
		/// </summary>
		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
	}

	public class PluginInfo
	{
		public BepInPlugin Metadata { get; internal set; }
		public string Location { get; internal set; }
	}

	public static class Paths
	{
		/// <summary>The game's folder: where the host program runs from.</summary>
		public static string GameRootPath => AppContext.BaseDirectory;
		public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		public PluginInfo Info { get; }
		public ManualLogSource Logger { get; }
		public ConfigFile Config { get; }

		protected BaseUnityPlugin()
		{
			var meta = GetType().GetCustomAttribute<BepInPlugin>();
			Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location };
			Logger = new ManualLogSource(meta.Name);
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
		}
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		/// <summary>Adds each [BepInPlugin] class of the DLL to a new GameObject, as BepInEx does.</summary>
		public static List<BaseUnityPlugin> LoadPlugins(string dllPath)
		{
			// Plugins start in the order GetTypes returns them, not sorted by their dependencies
			// as BepInEx sorts them.
			var assembly = Assembly.LoadFrom(Path.GetFullPath(dllPath));
			return assembly.GetTypes()
				.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null)
				.Select(t =>
				{
					var go = new GameObject(t.FullName);
					UnityEngine.Object.DontDestroyOnLoad(go);
					return (BaseUnityPlugin)go.AddComponent(t);
				}).ToList();
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		public string SourceName { get; }
		public ManualLogSource(string sourceName) { SourceName = sourceName; }
		public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public abstract class AcceptableValueBase
	{
		public abstract object Clamp(object value);
		public abstract string ToDescriptionString();
	}

	public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
	{
		public T MinValue { get; }
		public T MaxValue { get; }
		public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
		public override object Clamp(object value) =>
			((T)value).CompareTo(MinValue) < 0 ? MinValue : ((T)value).CompareTo(MaxValue) > 0 ? MaxValue : value;
		public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
	}

	public class ConfigDescription
	{
		public string Description { get; }
		public AcceptableValueBase AcceptableValues { get; }
		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
	}

	public abstract class ConfigEntryBase
	{
		public string Section, Key;
		public ConfigDescription Description;
		public object DefaultValue;
		public abstract object BoxedValue { get; set; }
	}

	public class ConfigEntry<T> : ConfigEntryBase
	{
		private T value;
		public T Value
		{
			get => value;
			// Setting Value here only clamps: unlike BepInEx, it raises no SettingChanged event
			// and does not save the file.
			set => this.value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
		}
		public override object BoxedValue { get => Value; set => Value = (T)value; }
	}

	/// <summary>
	/// An INI-like file: [Section], then "## description", "# Default value: x" and "Key = value"
	/// for each bound entry. Values present in the file win over the defaults; the file is written
	/// back with every bound entry each time one is bound.
	/// </summary>
	public class ConfigFile
	{
		private readonly Dictionary<(string, string), string> fromFile = new Dictionary<(string, string), string>();
		private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
		public string ConfigFilePath { get; }

		/// <summary>
		/// saveOnInit is ignored, so no file is written until the first Bind, while BepInEx saves
		/// at once when it is true.
		/// </summary>
		public ConfigFile(string configPath, bool saveOnInit)
		{
			ConfigFilePath = configPath;
			if (!File.Exists(configPath)) return;
			string section = "";
			foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
			{
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (!line.StartsWith("#") && line.Contains("="))
					fromFile[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
			}
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
			Bind(section, key, defaultValue, new ConfigDescription(description));

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
		{
			var existing = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
			if (existing != null) return existing;
			var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Description = configDescription };
			// Convert.ChangeType cannot read enum values from the file, which BepInEx reads with
			// its own type converters.
			entry.Value = fromFile.TryGetValue((section, key), out var text)
				? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
			entries.Add(entry);
			Save();
			return entry;
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
			var lines = new List<string>();
			foreach (var group in entries.GroupBy(e => e.Section))
			{
				lines.Add($"[{group.Key}]");
				lines.Add("");
				foreach (var e in group)
				{
					lines.Add("## " + e.Description?.Description);
					lines.Add("# Setting type: " + e.BoxedValue.GetType().Name);
					lines.Add("# Default value: " + Text(e.DefaultValue));
					if (e.Description?.AcceptableValues != null) lines.Add(e.Description.AcceptableValues.ToDescriptionString());
					lines.Add($"{e.Key} = {Text(e.BoxedValue)}");
					lines.Add("");
				}
			}
			File.WriteAllLines(ConfigFilePath, lines);
		}

		private static string Text(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
	}
}
