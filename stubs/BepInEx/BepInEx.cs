// Stand-in for the BepInEx mod loader's plug-in attribute.
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin(string guid, string name, string version) : Attribute
{
	public string GUID { get; } = guid;
	public string Name { get; } = name;
	public string Version { get; } = version;
}
