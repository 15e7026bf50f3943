/*
 * Checks the soldiers' path search limit. A larger grid raises the limit for one match, and the
 * match end writes the game's 4000 again. A site found changed is reported and left alone. The
 * tests read each site's 4-byte operand directly. Poke changes the page protection with
 * VirtualProtect so it can write one operand, then restores the old protection.
 */
using System;
using System.Runtime.InteropServices;
using DiceKingdoms.Game;
using Xunit;

namespace MelsaNex.LobbyRules.Tests;

public class CombatTests : GameTest
{
	[DllImport("kernel32")]
	static extern bool VirtualProtect(IntPtr address, UIntPtr size, uint protect, out uint old);

	static unsafe void Poke(IntPtr site, int value)
	{
		Assert.True(VirtualProtect(site, 4, 0x40, out var old));
		*(int*)site = value;
		VirtualProtect(site, 4, old, out _);
	}

	static unsafe int Operand(int site) => *(int*)Soldiers.Sites[site];

	[Fact]
	public void ThePathLimitGrowsWithTheBoardDuringTheMatch()
	{
		Rules("lobbyrules.islandGrid=99");
		// The operands hold 16328, one below the 16329 steps logged.
		Assert.Contains("[combat] soldier path search limit 16329 steps", Output(Game.StartMatch));
		// ceil(4000 x (99/49)^2), in both compares.
		Assert.Equal((16328, 16328), (Operand(0), Operand(1)));
		Game.EndMatch();
		Assert.Equal(4000, Soldiers.PathSearchLimit);
		Rules("lobbyrules.islandGrid=49");
		Assert.DoesNotContain("[combat]", Output(Game.StartMatch));
		Assert.Equal(4000, Soldiers.PathSearchLimit);
	}

	[Fact]
	public void AChangedOperandLeavesEverySiteAsItIs()
	{
		Rules("lobbyrules.islandGrid=99");
		Game.StartMatch();
		Poke(Soldiers.Sites[1], 1234);
		try
		{
			// Site 0 also keeps 16328: one unexpected operand stops the restore for every site.
			Assert.Contains("[combat] path limit: unexpected value 1234 (left as it is)", Output(Game.EndMatch));
			Assert.Equal((16328, 1234), (Operand(0), Operand(1)));
		}
		finally
		{
			// Back to the last written value, a match at the game's size writes the game's limit again.
			Poke(Soldiers.Sites[1], 16328);
			Rules("lobbyrules.islandGrid=49");
			Game.StartMatch();
			Game.EndMatch();
		}
	}
}
