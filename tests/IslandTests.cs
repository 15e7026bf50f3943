/*
 * Plays matches under custom island rules and checks the prefab's grid and every spawned island,
 * then checks that the prefab holds the game's values once the match ends. FishTiles reads a
 * grid's tile list straight from native memory at fixed offsets and returns the indices of the
 * tiles it picks, so the tests can set that count against the grid's Fish figure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiceKingdoms.Game;
using UnityEngine;
using Xunit;

namespace MelsaNex.LobbyRules.Tests;

public class IslandTests : GameTest
{
	static unsafe List<int> FishTiles(IslandGrid grid)
	{
		var tiles = *(byte**)(*(byte**)(grid.Pointer + 296) + 16);
		var fish = new List<int>();
		for (var i = 0; i < *(int*)(tiles + 24); i++)
			if (tiles[32 + 8 * i] != 0 && *(int*)(tiles + 36 + 8 * i) == 5) fish.Add(i);
		return fish;
	}

	[Fact]
	public void AMatchAtACustomSizeSizesEveryIslandAndIsUndoneAfter()
	{
		Rules("lobbyrules.islandGrid=99", "lobbyrules.landSize=80");
		var log = Output(Game.StartMatch);
		var prefab = Game.islandPrefab.grid;
		Assert.Equal(99, prefab.size.x);
		// round(18 x 99/49 x 0.8) = 29; the fish target is round(12 x (29/18)^2) = 31.
		Assert.Equal(29, prefab.generationParameters.hardLimit.radius);
		Assert.Contains("[island] island prefab: grid 99x99, land radius 29", log);
		Assert.All(Game.islands, island =>
		{
			Assert.Equal(99, island.size.y);
			Assert.Equal(29, island.generationParameters.hardLimit.radius);
			Assert.Equal(31, island.Fish);
			Assert.Equal(31, FishTiles(island).Count);
		});
		Game.EndMatch();
		// EndMatch puts the game's own grid, land radius and fish count back on the prefab.
		Assert.Equal(49, prefab.size.x);
		Assert.Equal(18, prefab.generationParameters.hardLimit.radius);
		Assert.Equal(12, prefab.generationParameters.nature.fish.maxCount);
	}

	[Fact]
	public void TheSameIslandIsThinnedTheSameWayTwice()
	{
		Rules("lobbyrules.islandGrid=99");
		// Each island is generated with seed 1000 plus its index, so island 1 gets the same seed
		// in both matches.
		Game.StartMatch();
		var first = FishTiles(Game.islands[0]);
		Game.EndMatch();
		Game.StartMatch();
		Assert.Equal(first, FishTiles(Game.islands[0]));
	}

	[Fact]
	public void GridsStayOddAndWithinTheRule()
	{
		// 300 is outside the rule's limits and is refused. The even 100 is taken, and the match
		// grid is one larger.
		Assert.False(Host.SetRule("lobbyrules.islandGrid=300"));
		Rules("lobbyrules.islandGrid=100");
		Game.StartMatch();
		Assert.Equal(101, Game.islands[0].size.x);
	}

	[Fact]
	public void TheGamesIslandsWhileThePluginIsOff()
	{
		// Bind with the same section and key returns the entry already bound, so setting it turns
		// the plug-in off until the finally block.
		var enabled = Plugin.Config.Bind("General", "Enabled", true, "");
		enabled.Value = false;
		try
		{
			Rules("lobbyrules.islandGrid=99");
			Game.StartMatch();
			Assert.Equal(49, Game.islands[0].size.x);
			Assert.Equal(12, Game.islands[0].Fish);
		}
		finally { enabled.Value = true; }
	}

	[Fact]
	public void AnExperimentalGridAsksFirst()
	{
		var old = Console.In;
		// The menu is the only screen-space overlay canvas; deactivating it hides it from scene
		// searches.
		var menu = Resources.FindObjectsOfTypeAll<Canvas>().Single(c => c.renderMode == RenderMode.ScreenSpaceOverlay).gameObject;
		try
		{
			// Without the game's UI no dialog shows, and the grid falls back to the largest normal one.
			menu.SetActive(false);
			Assert.Contains("needs the warning dialog", Output(() => Rules("lobbyrules.islandGrid=151")));
			Assert.Equal("119", ModCore.ModCore.Lobby.Rules.Find("lobbyrules.islandGrid").Text);
			menu.SetActive(true);
			Console.SetIn(new StringReader("n\n"));
			// 151 is in the experimental range, so the prompt reads Console.In; "n" keeps the 119
			// set just before.
			Assert.Contains("Grid 151 is experimental (121 .. 201)", Output(() => Rules("lobbyrules.islandGrid=151")));
			Assert.Equal("119", ModCore.ModCore.Lobby.Rules.Find("lobbyrules.islandGrid").Text);
			Console.SetIn(new StringReader("y\n"));
			Output(() => Rules("lobbyrules.islandGrid=151"));
			Assert.Equal("151", ModCore.ModCore.Lobby.Rules.Find("lobbyrules.islandGrid").Text);
		}
		finally
		{
			menu.SetActive(true);
			Console.SetIn(old);
		}
	}
}
