// Stand-in for the plug-in loader's library (BepInEx): a small working replacement for the parts the plug-in
// calls. ConfigFile really reads and writes its cfg file ("[Section]", "## description", "Key = value").
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID { get; }
		public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
	}

	public static class Paths
	{
		/// <summary>The loader's config folder; BepInEx/config under the current directory unless set.</summary>
		public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		public Configuration.ConfigFile Config { get; }

		protected BaseUnityPlugin() =>
			Config = new(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
	}

	/// <summary>Runs the calls that other threads hand to the main thread, once a frame, as the loader does.</summary>
	public class ThreadingHelper : ISynchronizeInvoke
	{
		private static readonly int s_mainThread = Environment.CurrentManagedThreadId;
		private static readonly Queue<(Delegate method, object[] args)> s_queue = new();
		public static ISynchronizeInvoke SynchronizingObject { get; } = new ThreadingHelper();

		public bool InvokeRequired => Environment.CurrentManagedThreadId != s_mainThread;

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			lock (s_queue) s_queue.Enqueue((method, args));
			return null;
		}

		public object EndInvoke(IAsyncResult result) => null;

		public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);

		/// <summary>The host's frame: runs the queued calls on the main thread.</summary>
		public static void RunQueued()
		{
			while (true)
			{
				(Delegate method, object[] args) call;
				lock (s_queue)
					if (!s_queue.TryDequeue(out call)) return;
				call.method.DynamicInvoke(call.args);
			}
		}
	}
}

namespace BepInEx.Configuration
{
	public class ConfigDescription
	{
		public string Description { get; }
		public object[] Tags { get; }
		public ConfigDescription(string description, params object[] tags) { Description = description; Tags = tags; }
	}

	public class ConfigDefinition
	{
		public string Section { get; }
		public string Key { get; }
		public ConfigDefinition(string section, string key) { Section = section; Key = key; }
	}

	public sealed class SettingChangedEventArgs : EventArgs
	{
		public ConfigEntryBase ChangedSetting { get; }
		public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;
	}

	public abstract class ConfigEntryBase
	{
		private object m_value;
		public ConfigFile ConfigFile { get; }
		public ConfigDefinition Definition { get; }
		public ConfigDescription Description { get; }
		public Type SettingType { get; }
		public object DefaultValue { get; }

		protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
		{
			ConfigFile = configFile;
			Definition = definition;
			SettingType = settingType;
			DefaultValue = m_value = defaultValue;
			Description = description ?? new ConfigDescription("");
		}

		/// <summary>Setting another value raises the file's SettingChanged.</summary>
		public object BoxedValue
		{
			get => m_value;
			set
			{
				if (Equals(m_value, value)) return;
				m_value = value;
				ConfigFile.OnSettingChanged(this);
			}
		}

		public string GetSerializedValue() => Convert.ToString(m_value, CultureInfo.InvariantCulture);

		/// <summary>A value that does not parse as the setting's type is left out.</summary>
		public void SetSerializedValue(string value)
		{
			try
			{
				BoxedValue = SettingType.IsEnum ? Enum.Parse(SettingType, value) : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
			}
			catch (FormatException) { }
			catch (OverflowException) { }
		}
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		public ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
			: base(configFile, definition, typeof(T), defaultValue, description) { }

		public T Value
		{
			get => (T)BoxedValue;
			set => BoxedValue = value;
		}
	}

	public class ConfigFile
	{
		private readonly Dictionary<(string, string), ConfigEntryBase> m_entries = new();
		/// <summary>Values in the file for entries that are not bound yet.</summary>
		private readonly Dictionary<(string, string), string> m_orphans = new();
		private bool m_reloading;

		public string ConfigFilePath { get; }
		public event EventHandler<SettingChangedEventArgs> SettingChanged;

		public ConfigFile(string configPath)
		{
			ConfigFilePath = configPath;
			Directory.CreateDirectory(Path.GetDirectoryName(configPath));
			if (File.Exists(configPath)) Reload();
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
			Bind(section, key, defaultValue, new ConfigDescription(description));

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
		{
			if (m_entries.TryGetValue((section, key), out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
			ConfigEntry<T> entry = new(this, new ConfigDefinition(section, key), defaultValue, configDescription);
			m_entries[(section, key)] = entry;
			if (m_orphans.Remove((section, key), out string value)) entry.SetSerializedValue(value);
			Save();
			return entry;
		}

		/// <summary>Reads the file and sets the entries whose values changed, without writing it.</summary>
		public void Reload()
		{
			string section = "";
			m_reloading = true;
			try
			{
				foreach (string raw in File.ReadAllLines(ConfigFilePath))
				{
					string line = raw.Trim();
					if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
					else if (!line.StartsWith('#') && line.IndexOf('=') is var equals and > 0)
					{
						(string, string) key = (section, line[..equals].Trim());
						string value = line[(equals + 1)..].Trim();
						if (m_entries.TryGetValue(key, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
						else m_orphans[key] = value;
					}
				}
			}
			finally { m_reloading = false; }
		}

		public void Save()
		{
			using StreamWriter writer = new(ConfigFilePath);
			var lines = m_entries.Select(e => (e.Key, e.Value.Description.Description, Value: e.Value.GetSerializedValue()))
				.Concat(m_orphans.Select(o => (o.Key, Description: "", o.Value)));
			foreach (var section in lines.GroupBy(l => l.Key.Item1))
			{
				writer.WriteLine($"[{section.Key}]");
				foreach (var (key, description, value) in section)
				{
					writer.WriteLine();
					if (description != "") writer.WriteLine("## " + description);
					writer.WriteLine($"{key.Item2} = {value}");
				}
				writer.WriteLine();
			}
		}

		internal void OnSettingChanged(ConfigEntryBase entry)
		{
			if (!m_reloading) Save();
			SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
		}
	}
}
