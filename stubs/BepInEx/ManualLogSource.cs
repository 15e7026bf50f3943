// Stand-in for BepInEx's log source: writes each line to the console.
using System;

namespace BepInEx.Logging;

public sealed class ManualLogSource(string sourceName)
{
	public string SourceName { get; } = sourceName;

	public void LogInfo(object data) => Write("Info", data);
	public void LogWarning(object data) => Write("Warning", data);
	public void LogError(object data) => Write("Error", data);

	void Write(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
}
