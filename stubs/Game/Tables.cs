// Stand-in for the game's unit, building, technology and civilization tables: a few of each.
using System.Collections.Generic;

namespace DiceKingdoms.Game;

public class Unit
{
	public enum Type { Worker, Archer, Spearman, Knight, Catapult }
}

public enum BuildingTypeName { House, Farm, Sawmill, Tower, Temple }

public enum TechnologyName { Agriculture, Masonry, Archery }

public enum CivilizationType { Highlanders = 3, Islanders = 7, Nomads = 12 }

public readonly record struct Chance(int Numerator, int Denominator)
{
	public override string ToString() => $"{Numerator} in {Denominator}";
}

public record struct ResourceValues(int Food, int Wood, int Stone, int Gold, int Hammer, int Culture, int Military, int Disaster);

public record struct UnitStats(int AttackPeriod, int AttackDelay, int AggroDistance, int Range,
	Chance Parry, Chance BlockArrow, Chance MissChance, bool IsRanged);

public static class Tables
{
	public static readonly Dictionary<Unit.Type, UnitStats> Units = new()
	{
		[Unit.Type.Worker] = new(60, 20, 2, 1, new(0, 100), new(0, 100), new(20, 100), false),
		[Unit.Type.Archer] = new(50, 15, 8, 6, new(5, 100), new(0, 100), new(25, 100), true),
		[Unit.Type.Spearman] = new(40, 12, 5, 1, new(1, 5), new(1, 10), new(10, 100), false),
		[Unit.Type.Knight] = new(35, 10, 6, 1, new(3, 10), new(1, 5), new(5, 100), false),
		[Unit.Type.Catapult] = new(120, 40, 10, 9, new(0, 1), new(0, 1), new(30, 100), true),
	};

	/// <summary>A civilization's own stats for the units it changes.</summary>
	public static readonly Dictionary<(CivilizationType, Unit.Type), UnitStats> CivilizationUnits = new()
	{
		[(CivilizationType.Highlanders, Unit.Type.Spearman)] = Units[Unit.Type.Spearman] with { Parry = new(3, 10), AggroDistance = 6 },
		[(CivilizationType.Islanders, Unit.Type.Archer)] = Units[Unit.Type.Archer] with { Range = 7 },
	};

	/// <summary>The civilizations in the order the lobby lists them.</summary>
	public static readonly CivilizationType[] LobbyOrder = { CivilizationType.Nomads, CivilizationType.Highlanders, CivilizationType.Islanders };
}
