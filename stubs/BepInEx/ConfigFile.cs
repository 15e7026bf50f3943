// Stand-in for BepInEx's config file: `[Section]` and `Key = Value` lines, written back with every bound entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigFile
{
	readonly string _path;
	readonly Dictionary<(string, string), string> _read = new();
	readonly List<(string Section, string Key, string Description, Func<string> Value)> _entries = new();
	readonly Dictionary<(string, string), object> _bound = new();

	public ConfigFile(string path)
	{
		_path = path;
		if (!File.Exists(path)) return;
		var section = "";
		foreach (var raw in File.ReadAllLines(path))
		{
			var line = raw.Trim();
			if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
			else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var eq)
				_read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
		}
	}

	public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
	{
		// A key bound before gives the same entry.
		if (_bound.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
		var entry = new ConfigEntry<T> { Value = defaultValue };
		_bound[(section, key)] = entry;
		// A value the user wrote that does not parse keeps the default.
		if (_read.TryGetValue((section, key), out var text))
			try { entry.Value = (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
			catch (FormatException) { }
		_entries.Add((section, key, description, () => Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture)));
		Save();
		return entry;
	}

	void Save()
	{
		var text = new StringBuilder();
		string section = null;
		foreach (var e in _entries)
		{
			if (e.Section != section) text.Append($"{(section == null ? "" : "\n")}[{section = e.Section}]\n");
			// Writes only the description and the value, unlike BepInEx, which also writes each
			// setting's type and default value.
			text.Append($"\n## {e.Description}\n{e.Key} = {e.Value()}\n");
		}
		Directory.CreateDirectory(Path.GetDirectoryName(_path));
		File.WriteAllText(_path, text.ToString());
	}
}

public sealed class ConfigEntry<T>
{
	/// <summary>
	/// Setting Value here neither saves nor raises an event, unlike BepInEx.
	/// </summary>
	public T Value { get; set; }
}
