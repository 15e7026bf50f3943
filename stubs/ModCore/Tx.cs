// Stand-in for the mod core's texts: a plug-in's `key=text` lines in lang/en.txt beside its assembly.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MelsaNex.ModCore.Tools;

public static class Tx
{
	static readonly Dictionary<Assembly, Dictionary<string, string>> Texts = new();

	/// <summary>The calling plug-in's text for the key, formatted with the args; null for a key it lacks.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string T(string key, params object[] args)
	{
		var plugin = Assembly.GetCallingAssembly();
		if (!Texts.TryGetValue(plugin, out var texts))
		{
			Texts[plugin] = texts = new();
			var path = Path.Combine(Path.GetDirectoryName(plugin.Location), "lang", "en.txt");
			if (File.Exists(path))
				foreach (var line in File.ReadAllLines(path))
					if (line.IndexOf('=') is > 0 and var eq) texts[line[..eq].Trim()] = line[(eq + 1)..].Trim();
		}
		return texts.TryGetValue(key, out var text) ? string.Format(text, args) : null;
	}
}
