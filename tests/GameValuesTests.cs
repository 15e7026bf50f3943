/*
 * Drives GameValues, which keeps its edits in the lobby rule lobbyrules.values as key=value pairs
 * joined by ';' and hands them to the unit and balance mods it registers. Keys read
 * u.civ.unit.Field, b.building.Field or t.technology.Field. Each number is the enum position, and
 * the civilization is its lobby position, or -1 for all.
 */
using System.Linq;
using DiceKingdoms.Game;
using Xunit;

namespace MelsaNex.LobbyRules.Tests;

public class GameValuesTests : GameTest
{
	[Fact]
	public void TheValuesRuleReachesTheRegisteredMods()
	{
		Rules("lobbyrules.values=u.-1.2.Range=6;u.1.2.Parry=25;b.3.Health=500;b.3.Wood=40;t.1.Gold=90;x=1;u.0.2.Range=oops");
		var units = ModCore.ModCore.Units.Mods.Single(m => m.Id == "lobbyrules.units").Changes;
		// x=1 is no known key and "oops" is not a number, so both are dropped and two unit changes
		// remain.
		Assert.Equal(2, units.Count);
		Assert.Equal(6, units[(-1, Unit.Type.Spearman)].Range);
		// Lobby position 1 is the Highlanders.
		Assert.Equal(new Chance(25, 100), units[((int)CivilizationType.Highlanders, Unit.Type.Spearman)].Parry);
		var balance = ModCore.ModCore.Balance.Mods.Single(m => m.Id == "lobbyrules.balance");
		Assert.Equal(500, balance.Buildings[BuildingTypeName.Tower].Health);
		// A resource field given on a building lands in that building's Cost.
		Assert.Equal(40, balance.Buildings[BuildingTypeName.Tower].Cost.Wood);
		Assert.Equal(90, balance.Costs[TechnologyName.Masonry].Gold);
		Assert.Single(balance.Costs);
	}

	[Fact]
	public void EditsGoThroughTheRuleAndStopWhileAMatchRuns()
	{
		var loads = 0;
		void Loaded() => loads++;
		GameValues.Changed += Loaded;
		try
		{
			Assert.True(GameValues.Set("b.3.Health", 500));
			Assert.True(GameValues.Set("u.-1.2.Range", 6));
			// Set writes through the rule, whose text keeps the pairs in the order they were set.
			Assert.Equal("b.3.Health=500;u.-1.2.Range=6", ModCore.ModCore.Lobby.Rules.Find("lobbyrules.values").Text);
			Assert.Equal(500, GameValues.Get("b.3.Health"));
			Assert.True(GameValues.Set("b.3.Health", null));
			Assert.Null(GameValues.Get("b.3.Health"));
			Assert.Equal(1, GameValues.Count);
			// Changed fires once for each of the three sets, the removal included.
			Assert.Equal(3, loads);

			Game.StartMatch();
			Assert.False(GameValues.Editable);
			Assert.False(GameValues.Set("b.3.Health", 1));
			// While a match runs the rule list is fixed, so edits and ResetAll are refused and the
			// one value outlasts the match.
			Assert.False(GameValues.ResetAll());
			Game.EndMatch();
			Assert.Equal(1, GameValues.Count);

			Assert.True(GameValues.ResetAll());
			Assert.Equal(0, GameValues.Count);
			Assert.Equal(4, loads);
		}
		finally { GameValues.Changed -= Loaded; }
	}

	[Fact]
	public void BaseValuesRangesResourcesAndPercentages()
	{
		var highlanders = (int)CivilizationType.Highlanders;
		// The Highlanders' own spearman parry wins; the range they leave to the unit's own.
		Assert.Equal(30, GameValues.UnitBase(highlanders, (int)Unit.Type.Spearman, "Parry"));
		Assert.Equal(1, GameValues.UnitBase(highlanders, (int)Unit.Type.Spearman, "Range"));
		// The Nomads have no spearman of their own, so they get the shipped 1 in 5, read as 20.
		Assert.Equal(20, GameValues.UnitBase((int)CivilizationType.Nomads, (int)Unit.Type.Spearman, "Parry"));
		Assert.Equal(20, GameValues.UnitBase(-1, (int)Unit.Type.Spearman, "Parry"));
		Assert.Equal(0, GameValues.UnitBase(-1, (int)Unit.Type.Spearman, "Speed"));
		Assert.True(GameValues.IsRanged((int)Unit.Type.Archer));
		Assert.False(GameValues.IsRanged((int)Unit.Type.Spearman));
		var cost = new ResourceValues(1, 2, 3, 4, 5, 6, 7, 8);
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, GameValues.Resources.Select(r => GameValues.Resource(cost, r)));
		Assert.Equal(0, GameValues.Resource(cost, "Iron"));
		// A zero denominator gives 0 instead of failing.
		Assert.Equal(33, GameValues.Percentage(new Chance(1, 3)));
		Assert.Equal(0, GameValues.Percentage(new Chance(1, 0)));
	}
}
