// The host's part: loads the plug-in as the BepInEx mod loader does, sets the lobby rules given on the command
// line as id=value, and plays a match in the game stand-in, printing what it shows.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using MelsaNex.LobbyRules;
using MelsaNex.ModCore;
using UnityEngine;

// Loads the plug-in before the game is touched, as the mod loader would; the first read of
// GameState.Instance then boots the game.
Host.Load();
var game = GameState.Instance;
Console.WriteLine("Lobby rules:");
foreach (var group in ModCore.Lobby.Groups.All)
{
	Console.WriteLine($"  {group.Name}");
	// Hidden rules are left out. Only number rules get Limits, so a text rule prints empty
	// brackets. The editable mark needs the local player to host, no match to run, and the rule's
	// own list check to agree.
	foreach (var rule in group.Rules.Where(r => !r.Hidden))
		Console.WriteLine($"    {rule.Name} ({rule.Id}) = {rule.Text} [{rule.Limits}]{(rule.EditableInList ? ", editable" : "")}");
}
// Arguments apply in order, so a later one for the same id wins. Find gets the same id SetRule
// used, so the report shows the rule's text after the attempt, even when the value was refused.
foreach (var arg in args)
{
	var taken = Host.SetRule(arg);
	var rule = ModCore.Lobby.Rules.Find(arg.Split('=')[0]);
	Console.WriteLine($"{arg}: {(taken ? "taken" : "refused")}{(rule == null ? ", no such rule" : $", now {rule.Text}")}");
}
foreach (var mod in ModCore.Units.Mods)
{
	Console.WriteLine($"{mod.Name} ({mod.Id}): {mod.Changes.Count} changes");
	// A civilization key of -1 means every civilization; any other key prints as the enum name, or
	// as the bare number when the enum defines none.
	foreach (var ((civ, unit), change) in mod.Changes)
		Console.WriteLine($"  {unit} ({(int)unit}) in {(civ < 0 ? "every civilization" : (CivilizationType)civ)}: {change}");
}
foreach (var mod in ModCore.Balance.Mods)
{
	Console.WriteLine($"{mod.Name} ({mod.Id}): {mod.Buildings.Count + mod.Costs.Count} changes");
	foreach (var (building, change) in mod.Buildings) Console.WriteLine($"  {building} ({(int)building}): {change}");
	foreach (var (tech, cost) in mod.Costs) Console.WriteLine($"  {tech} ({(int)tech}) costs: {cost}");
}

Console.WriteLine("-- the match starts");
// StartMatch raises Starting, spawns the islands from the prefab's grid, then raises Started, so
// the islands printed next belong to this match.
game.StartMatch();
foreach (var island in game.islands)
	Console.WriteLine($"{island.name}: grid {island.size.x}x{island.size.y}, land radius {island.generationParameters.hardLimit.radius}, " +
		$"hill groups {island.HillGroups}, forests {island.Forests}, rocks {island.Rocks}, fish {island.Fish}");
PrintView();
game.EndMatch();
Console.WriteLine("-- the match has ended");
// The prefab is read after EndMatch, where the island tests expect the game's own grid 49, land
// radius 18 and 12 fish again.
var prefab = game.islandPrefab.grid;
var p = prefab.generationParameters;
Console.WriteLine($"island prefab: grid {prefab.size.x}x{prefab.size.y}, land radius {p.hardLimit.radius}, hill groups {p.innerCliffs.numberMains.x}-{p.innerCliffs.numberMains.y}, " +
	$"forests ~{p.nature.trees.count.average:0.#}, rock fields ~{p.nature.rocks.count.average:0.#}, fish up to {p.nature.fish.maxCount} within {p.nature.fish.maximumDistance:0.##}");
PrintView();

// Runs once during the match and once after it. Scene searches see only active objects in a loaded
// scene. Resources also finds the canvas booted outside any scene, which is marked ", asset".
void PrintView()
{
	var camera = UnityEngine.Object.FindObjectOfType<CameraMovement>();
	Console.WriteLine($"camera: panning bound {camera.baseHorizontalBound:0.##}, lowest height {camera.minHeight:0.##}");
	foreach (var canvas in Resources.FindObjectsOfTypeAll<Canvas>())
		Console.WriteLine($"canvas {canvas.name} ({canvas.renderMode}{(canvas.gameObject.scene.IsValid() ? "" : ", asset")}): plane distance {canvas.planeDistance:0.###}");
	foreach (var plane in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
		Console.WriteLine($"{plane.name} ({plane.sharedMaterial.name}): scale {plane.transform.localScale}");
	// The islands stay listed after the match ends, because only SpawnIslands clears them, so this
	// holds once any match has run.
	if (game.islands.Count > 0)
		Console.WriteLine($"camera focused on {game.islands[0].name}: {camera.Position(new CameraMovement.Focus(game.islands[0], 0f, false))}");
	var harvest = UnityEngine.Object.FindObjectOfType<HarvestInterface>();
	harvest.CreateDices();
	Console.WriteLine($"dice holder: position {harvest.dicesHolder.localPosition}, scale {harvest.dicesHolder.localScale}");
	Console.WriteLine($"soldiers' path search limit: {Soldiers.PathSearchLimit} steps");
}

public static class Host
{
	/// <summary>Creates the plug-in's BepInPlugin class and calls its Load, as the mod loader does.</summary>
	public static BasePlugin Load()
	{
		// Single throws unless exactly one type in the plug-in's assembly is a BasePlugin that
		// carries BepInPlugin.
		var type = typeof(Plugin).Assembly.GetTypes()
			.Single(t => typeof(BasePlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
		var plugin = (BasePlugin)Activator.CreateInstance(type);
		plugin.Load();
		return plugin;
	}

	/// <summary>Sets one id=value lobby rule; false when there is no such rule or the lobby does not take the value.</summary>
	public static bool SetRule(string arg)
	{
		var eq = arg.IndexOf('=');
		// eq > 0 refuses a missing '=' and an empty id. Only the first '=' splits, so
		// "lobbyrules.values=u.-1.2.Range=6" passes "u.-1.2.Range=6" on as the value.
		return eq > 0 && ModCore.Lobby.Rules.Find(arg[..eq]) is { } rule && rule.TrySetText(arg[(eq + 1)..]);
	}
}
