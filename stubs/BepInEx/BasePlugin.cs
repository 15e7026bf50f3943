// Stand-in for BepInEx's IL2CPP plug-in base: its log and config file follow its BepInPlugin attribute.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
	public ManualLogSource Log { get; }
	public ConfigFile Config { get; }

	protected BasePlugin()
	{
		var info = GetType().GetCustomAttribute<BepInPlugin>();
		Log = new ManualLogSource(info.Name);
		Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
	}

	public abstract void Load();
}

public static class Paths
{
	public static string ConfigPath => Path.Combine(System.AppContext.BaseDirectory, "BepInEx", "config");
}
