// Stand-in for the mod core: the lobby and its rules, the match events, and the registries of unit and
// balance changes, following the game stand-in's match.
using DiceKingdoms.Game;

namespace MelsaNex.ModCore;

public static class ModCore
{
	public static readonly Lobby Lobby = new();
	public static readonly MatchEvents Match = new();
	public static readonly UnitMods Units = new();
	public static readonly BalanceMods Balance = new();
	public static readonly Civilizations Civilizations = new();

	static ModCore() => GameState.PhaseChanged += phase =>
	{
		// The rules are fixed from before the islands spawn until before the end or reset is raised.
		Lobby.Rules.Fixed = phase is MatchPhase.Starting or MatchPhase.Started or MatchPhase.Rejoined;
		Match.Raise(phase);
	};
}

public sealed class MatchEvents
{
	public event System.Action Started, Rejoined, Reset, Ended;

	internal void Raise(MatchPhase phase) => (phase switch
	{
		MatchPhase.Started => Started,
		MatchPhase.Rejoined => Rejoined,
		MatchPhase.Reset => Reset,
		MatchPhase.Ended => Ended,
		_ => null,
	})?.Invoke();
}

public sealed class Civilizations
{
	/// <summary>The civilization type at lobby position <paramref name="number"/>, negative for none.</summary>
	public int FromLobbyNumber(int number) => number >= 0 && number < Tables.LobbyOrder.Length ? (int)Tables.LobbyOrder[number] : -1;
}
