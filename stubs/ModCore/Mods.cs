// Stand-in for the mod core's unit and balance registries: each registered mod keeps the changes it is given.
using System.Collections.Generic;
using System.Linq;
using DiceKingdoms.Game;

namespace MelsaNex.ModCore;

public abstract class Mod(string id, string name, int priority, string description)
{
	public string Id { get; } = id;
	public string Name { get; } = name;
	public int Priority { get; } = priority;
	public string Description { get; } = description;
}

/// <summary>A change's set fields, "Name value, ...".</summary>
public abstract class Change
{
	public override string ToString() => string.Join(", ", GetType().GetFields()
		.Where(f => f.GetValue(this) != null).Select(f => $"{f.Name} {f.GetValue(this)}"));
}

public sealed class UnitStatChange : Change
{
	public int? AttackPeriod, AttackDelay, AggroDistance, Range;
	public Chance? Parry, BlockArrow, MissChance;
}

public sealed class ResourceChange : Change
{
	public int? Food, Wood, Stone, Gold, Hammer, Culture, Military, Disaster;
}

public sealed class BuildingChange : Change
{
	public int? Health, TowerRange, TowerPeriod;
	public ResourceChange Cost;
}

public sealed class UnitStatsMod(string id, string name, int priority, string description) : Mod(id, name, priority, description)
{
	/// <summary>By civilization type, -1 for every civilization.</summary>
	public readonly Dictionary<(int Civilization, Unit.Type Unit), UnitStatChange> Changes = new();

	public void Set(Unit.Type unit, UnitStatChange change) => Changes[(-1, unit)] = change;
	public void Set(int civilization, Unit.Type unit, UnitStatChange change) => Changes[(civilization, unit)] = change;
	public void ClearAll() => Changes.Clear();
}

public sealed class BalanceMod(string id, string name, int priority, string description) : Mod(id, name, priority, description)
{
	public readonly Dictionary<BuildingTypeName, BuildingChange> Buildings = new();
	public readonly Dictionary<TechnologyName, ResourceChange> Costs = new();

	public void Set(BuildingTypeName building, BuildingChange change) => Buildings[building] = change;
	public void SetCost(TechnologyName technology, ResourceChange cost) => Costs[technology] = cost;

	public void ClearAll()
	{
		Buildings.Clear();
		Costs.Clear();
	}
}

public sealed class UnitMods
{
	public readonly List<UnitStatsMod> Mods = new();

	public UnitStatsMod Register(string id, string name, int priority, string description)
	{
		Mods.Add(new UnitStatsMod(id, name, priority, description));
		return Mods[^1];
	}

	/// <summary>The unit's shipped stats.</summary>
	public UnitStats Default(Unit.Type unit) => Tables.Units[unit];

	/// <summary>What the civilization sets otherwise than the shipped stats, null where it sets nothing.</summary>
	public UnitStatChange CivilizationDefaults(int civilization, Unit.Type unit)
	{
		if (!Tables.CivilizationUnits.TryGetValue(((CivilizationType)civilization, unit), out var own)) return null;
		var d = Default(unit);
		return new UnitStatChange
		{
			AttackPeriod = Own(own.AttackPeriod, d.AttackPeriod),
			AttackDelay = Own(own.AttackDelay, d.AttackDelay),
			AggroDistance = Own(own.AggroDistance, d.AggroDistance),
			Range = Own(own.Range, d.Range),
			Parry = Own(own.Parry, d.Parry),
			BlockArrow = Own(own.BlockArrow, d.BlockArrow),
			MissChance = Own(own.MissChance, d.MissChance),
		};
	}

	static T? Own<T>(T own, T shipped) where T : struct => own.Equals(shipped) ? null : own;
}

public sealed class BalanceMods
{
	public readonly List<BalanceMod> Mods = new();

	public BalanceMod Register(string id, string name, int priority, string description)
	{
		Mods.Add(new BalanceMod(id, name, priority, description));
		return Mods[^1];
	}
}
