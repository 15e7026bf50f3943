using System;
using System.IO;
using DiceKingdoms.Game;
using MelsaNex.ModCore;
using Xunit;

// The plug-in holds static state and its patches stay for the process: it is loaded once, as the example loads
// it, and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaNex.LobbyRules.Tests;

/// <summary>Each test starts in the lobby, at the game's island size and with no edited values.</summary>
public abstract class GameTest
{
	static readonly Lazy<BepInEx.Unity.IL2CPP.BasePlugin> Loaded = new(Host.Load);
	protected static BepInEx.Unity.IL2CPP.BasePlugin Plugin => Loaded.Value;
	protected static GameState Game => GameState.Instance;

	protected GameTest()
	{
		// Loaded first, then the game boots, as in the example.
		_ = Plugin;
		var game = Game;
		if (ModCore.ModCore.Lobby.Rules.Fixed) game.EndMatch();
		Rules("lobbyrules.islandGrid=49", "lobbyrules.landSize=100", "lobbyrules.values=");
	}

	protected static void Rules(params string[] rules)
	{
		foreach (var rule in rules) Assert.True(Host.SetRule(rule), rule);
	}

	/// <summary>What the action writes to the console, the plug-in's log among it.</summary>
	protected static string Output(Action action)
	{
		var old = Console.Out;
		var text = new StringWriter();
		Console.SetOut(text);
		try { action(); }
		finally { Console.SetOut(old); }
		return text.ToString();
	}
}
