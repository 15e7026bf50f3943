/*
 * Checks what loading the plugin sets up: the default texts of its lobby rules, a values rule that
 * is hidden and can't be edited in the list, the unit and balance mods, and three config switches
 * that start on.
 */
using System.IO;
using System.Linq;
using BepInEx.Unity.IL2CPP;
using Xunit;

namespace MelsaNex.LobbyRules.Tests;

public class PluginTests : GameTest
{
	[Fact]
	public void LoadingRegistersRulesModsAndConfigEntries()
	{
		var rules = ModCore.ModCore.Lobby.Rules;
		Assert.Equal("49", rules.Find("lobbyrules.islandGrid").Text);
		Assert.Equal("100", rules.Find("lobbyrules.landSize").Text);
		var values = rules.Find("lobbyrules.values");
		Assert.True(values.Hidden);
		Assert.False(values.EditableInList);
		Assert.Contains(ModCore.ModCore.Units.Mods, m => m.Id == "lobbyrules.units");
		Assert.Contains(ModCore.ModCore.Balance.Mods, m => m.Id == "lobbyrules.balance");
		// The file on disk is checked, so the entries must have been saved, not only bound.
		var config = File.ReadAllLines(Path.Combine(Paths.ConfigPath, "melsanex.lobbyrules.cfg"));
		foreach (var key in new[] { "Enabled", "NormalCameraDistance", "WidenSea" })
			Assert.Contains(config, line => line.StartsWith(key + " = True"));
	}
}
