using System;
using System.Collections.Generic;
using System.Linq;
using DiceKingdoms.Game;
using MelsaNex.ModCore;

namespace MelsaNex.LobbyRules;

/// <summary>
/// The game's numbers in one lobby rule, `lobbyrules.values`.
///
/// The rule value is one line of `key=value` pairs, `;` separated:
///   u.<civilization or -1>.<unit type>.<stat>       AttackPeriod, AttackDelay, AggroDistance, Range,
///                                                   Parry (0 to 100), BlockArrow (0 to 100),
///                                                   MissChance (0 to 100)
///   b.<building type>.Health|TowerRange|TowerPeriod|<resource>
///   t.<technology>.<resource>
/// Absent, the game's own. Unknown keys and bad numbers are skipped.
/// </summary>
static class GameValues
{
	internal static readonly string[] UnitStats =
	{
		"AttackPeriod", "AttackDelay", "AggroDistance", "Range",
		"Parry", "BlockArrow", "MissChance",
	};
	internal static readonly string[] Percent = { "Parry", "BlockArrow", "MissChance" };
	internal static readonly string[] Resources =
	{
		"Food", "Wood", "Stone", "Gold", "Hammer", "Culture", "Military", "Disaster",
	};

	static LobbyRule<string> _rule;
	static UnitStatsMod _units;
	static BalanceMod _balance;

	// Sorted keys so the encoding is canonical.
	static readonly SortedDictionary<string, int> Values
		= new(StringComparer.Ordinal);

	/// <summary>The rule's value was loaded again.</summary>
	internal static event Action Changed;

	internal static bool Editable => _rule.Editable;
	internal static int Count => Values.Count;

	internal static void Install()
	{
		_units = ModCore.ModCore.Units.Register("lobbyrules.units", "Edited unit values",
			0, "The unit values the host set in the Game values window.");
		_balance = ModCore.ModCore.Balance.Register("lobbyrules.balance", "Edited building values",
			0, "The building and technology values the host set in the Game values window.");
		// The rule is hidden and never editable from the rule list, so edits come only through
		// Set.
		_rule = ModCore.ModCore.Lobby.Rules.Text("lobbyrules.values", "Game values", "",
			editable: () => false, hidden: true);
		// Load runs now and on every change, so the registered mods always follow the rule value.
		_rule.Changed += _ => Load();
		Load();
	}

	internal static int? Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

	/// <summary>Sets one value, or with null removes it; false if the rule is not editable or the
	/// write is refused.</summary>
	internal static bool Set(string key, int? value)
	{
		if (!Editable) return false;
		// This is a copy, so Values itself changes only when Load reads the rule back.
		var next = new SortedDictionary<string, int>(Values, StringComparer.Ordinal);
		if (value == null) next.Remove(key);
		else next[key] = value.Value;
		// The whole line is rewritten. For example, b.3.Health 500 and u.-1.2.Range 6 encode as
		// "b.3.Health=500;u.-1.2.Range=6".
		return _rule.TrySet(Encode(next));
	}

	/// <summary>
	/// An empty value clears every edit and gives back the game's numbers.
	/// </summary>
	internal static bool ResetAll() => Editable && _rule.TrySet("");

	static string Encode(SortedDictionary<string, int> values)
		=> string.Join(";", values.Select(kv => kv.Key + "=" + kv.Value));

	static void Load()
	{
		// Rebuilt from scratch, so a key no longer in the rule is no longer applied.
		Values.Clear();
		foreach (var pair in (_rule.Value ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			var eq = pair.IndexOf('=');
			// Pairs with no '=', an empty key or a value that is not an integer are dropped. A
			// repeated key keeps its last value.
			if (eq > 0 && int.TryParse(pair.Substring(eq + 1), out var v))
				Values[pair.Substring(0, eq)] = v;
		}
		// An error in Apply is logged, and Changed still fires with the parsed values.
		try { Apply(); }
		catch (Exception e) { Plugin.L.LogError($"game values: {e}"); }
		Changed?.Invoke();
	}

	static void Apply()
	{
		// Cleared first so that keys removed from the rule fall back to the game's values.
		_units.ClearAll();
		_balance.ClearAll();
		var units = new Dictionary<(int, int), UnitStatChange>();
		var buildings = new Dictionary<int, BuildingChange>();
		var techs = new Dictionary<int, ResourceChange>();
		foreach (var (key, v) in Values)
		{
			var f = key.Split('.');
			if (f[0] == "u" && f.Length == 4 && int.TryParse(f[1], out var civ)
				&& int.TryParse(f[2], out var unit))
			{
				// Civilization -1 applies to every civilization. Other numbers are lobby numbers
				// mapped to the civilization's type, and keys whose number maps to nothing are
				// skipped.
				if (civ >= 0 && (civ = ModCore.ModCore.Civilizations.FromLobbyNumber(civ)) < 0) continue;
				if (!units.TryGetValue((civ, unit), out var c)) units[(civ, unit)] = c = new UnitStatChange();
				SetUnit(c, f[3], v);
			}
			else if (f[0] == "b" && f.Length == 3 && int.TryParse(f[1], out var building))
			{
				if (!buildings.TryGetValue(building, out var c)) buildings[building] = c = new BuildingChange();
				switch (f[2])
				{
					case "Health": c.Health = v; break;
					case "TowerRange": c.TowerRange = v; break;
					case "TowerPeriod": c.TowerPeriod = v; break;
					// Any other field is taken as a cost resource. Unknown names set no field.
					default: SetResource(c.Cost ??= new ResourceChange(), f[2], v); break;
				}
			}
			else if (f[0] == "t" && f.Length == 3 && int.TryParse(f[1], out var tech))
			{
				if (!techs.TryGetValue(tech, out var c)) techs[tech] = c = new ResourceChange();
				SetResource(c, f[2], v);
			}
		}
		foreach (var ((civ, unit), change) in units)
			if (civ < 0) _units.Set((Unit.Type)unit, change);
			else _units.Set(civ, (Unit.Type)unit, change);
		foreach (var (building, change) in buildings) _balance.Set((BuildingTypeName)building, change);
		foreach (var (tech, cost) in techs) _balance.SetCost((TechnologyName)tech, cost);
	}

	static void SetUnit(UnitStatChange c, string stat, int v)
	{
		switch (stat)
		{
			case "AttackPeriod": c.AttackPeriod = v; break;
			case "AttackDelay": c.AttackDelay = v; break;
			case "AggroDistance": c.AggroDistance = v; break;
			case "Range": c.Range = v; break;
			// Stored as a chance out of 100, so 25 means 25 in 100.
			case "Parry": c.Parry = new Chance(v, 100); break;
			case "BlockArrow": c.BlockArrow = new Chance(v, 100); break;
			case "MissChance": c.MissChance = new Chance(v, 100); break;
		}
	}

	static void SetResource(ResourceChange c, string name, int v)
	{
		switch (name)
		{
			case "Food": c.Food = v; break;
			case "Wood": c.Wood = v; break;
			case "Stone": c.Stone = v; break;
			case "Gold": c.Gold = v; break;
			case "Hammer": c.Hammer = v; break;
			case "Culture": c.Culture = v; break;
			case "Military": c.Military = v; break;
			case "Disaster": c.Disaster = v; break;
		}
	}

	/// <summary>Chances are edited as a percentage; the game's denominator is whatever it is.</summary>
	internal static int Percentage(Chance c) => c.Denominator == 0 ? 0 : (int)Math.Round(100.0 * c.Numerator / c.Denominator);

	/// <summary>The unit's value for the stat before edits: the civilization's default where it sets
	/// one, else the unit's own.
	/// <paramref name="civ"/> is the civilization's own type, -1 for the table's own.</summary>
	internal static int UnitBase(int civ, int unit, string stat)
	{
		var values = ModCore.ModCore.Units.Default((Unit.Type)unit);
		var change = civ >= 0 ? ModCore.ModCore.Units.CivilizationDefaults(civ, (Unit.Type)unit) : null;
		// For each field, the civilization's default wins when set. Unknown stat names give 0.
		return stat switch
		{
			"AttackPeriod" => change?.AttackPeriod ?? values.AttackPeriod,
			"AttackDelay" => change?.AttackDelay ?? values.AttackDelay,
			"AggroDistance" => change?.AggroDistance ?? values.AggroDistance,
			"Range" => change?.Range ?? values.Range,
			"Parry" => Percentage(change?.Parry ?? values.Parry),
			"BlockArrow" => Percentage(change?.BlockArrow ?? values.BlockArrow),
			"MissChance" => Percentage(change?.MissChance ?? values.MissChance),
			_ => 0,
		};
	}

	/// <summary>From the shipped statistics rather than the effective ones.</summary>
	internal static bool IsRanged(int unit) => ModCore.ModCore.Units.Default((Unit.Type)unit).IsRanged;

	/// <summary>
	/// Unknown resource names give 0.
	/// </summary>
	internal static int Resource(ResourceValues r, string name) => name switch
	{
		"Food" => r.Food,
		"Wood" => r.Wood,
		"Stone" => r.Stone,
		"Gold" => r.Gold,
		"Hammer" => r.Hammer,
		"Culture" => r.Culture,
		"Military" => r.Military,
		"Disaster" => r.Disaster,
		_ => 0,
	};
}
