// Stand-in for the mod core's lobby: rule groups and rules, editable while the local player hosts and no match runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelsaNex.ModCore;

public sealed class Lobby
{
	public readonly RuleList Rules = new();
	public readonly GroupList Groups = new();
	/// <summary>The local player hosts the lobby, as the example's player does.</summary>
	public bool Hosting = true;
}

public sealed class GroupList
{
	readonly List<RuleGroup> _groups = new();

	public IEnumerable<RuleGroup> All => _groups.OrderBy(g => g.Order);

	public RuleGroup Get(string id, string name, int order)
	{
		var group = _groups.Find(g => g.Id == id);
		if (group == null) _groups.Add(group = new RuleGroup(id, name, order));
		return group;
	}
}

public sealed class RuleGroup(string id, string name, int order)
{
	public string Id { get; } = id;
	public string Name { get; } = name;
	public int Order { get; } = order;
	public readonly List<LobbyRule> Rules = new();
}

public sealed class RuleList
{
	readonly Dictionary<string, LobbyRule> _rules = new();

	/// <summary>True while a match runs.</summary>
	public bool Fixed { get; internal set; }

	public LobbyRule Find(string id) => _rules.GetValueOrDefault(id);

	public LobbyRule<int> Number(string id, string name, int value, int min, int max, int step, string description)
		=> Add(new LobbyRule<int>(id, name, value, v => v >= min && v <= max) { Description = description, Limits = $"{min} .. {max}, step {step}" });

	public LobbyRule<string> Text(string id, string name, string value, Func<bool> editable = null, bool hidden = false)
		=> Add(new LobbyRule<string>(id, name, value, _ => true) { ListEditable = editable, Hidden = hidden });

	T Add<T>(T rule) where T : LobbyRule
	{
		_rules.Add(rule.Id, rule);
		return rule;
	}
}

public abstract class LobbyRule(string id, string name)
{
	public string Id { get; } = id;
	public string Name { get; } = name;
	public string Description { get; init; }
	public string Limits { get; init; }
	public bool Hidden { get; init; }
	internal Func<bool> ListEditable { get; init; }

	public bool Editable => ModCore.Lobby.Hosting && !ModCore.Lobby.Rules.Fixed;
	/// <summary>Whether the lobby's rule list lets the player edit the rule.</summary>
	public bool EditableInList => Editable && (ListEditable?.Invoke() ?? true);
	public abstract string Text { get; }
	/// <summary>Parses the text as the rule's value and sets it.</summary>
	public abstract bool TrySetText(string text);
}

public sealed class LobbyRule<T>(string id, string name, T value, Func<T, bool> accepts) : LobbyRule(id, name)
{
	public T Value { get; private set; } = value;
	public event Action<T> Changed;
	public override string Text => Value?.ToString() ?? "";

	public LobbyRule<T> InGroup(RuleGroup group)
	{
		group.Rules.Add(this);
		return this;
	}

	public bool TrySet(T value)
	{
		if (!Editable || !accepts(value)) return false;
		if (EqualityComparer<T>.Default.Equals(Value, value)) return true;
		Value = value;
		Changed?.Invoke(value);
		return true;
	}

	public override bool TrySetText(string text)
	{
		object value = typeof(T) == typeof(int) ? (int.TryParse(text, out var n) ? n : null) : text;
		return value is T v && TrySet(v);
	}
}
