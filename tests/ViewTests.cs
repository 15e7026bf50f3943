/*
 * Starts matches after asking for a 99 grid, then checks how the camera bound, near canvas
 * distances, sea width, focus positions and dice holder scale, that a rejoin keeps them, and that
 * ending the match brings back the game's values.
 */
using System.Linq;
using DiceKingdoms.Game;
using DiceKingdoms.Interface;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace MelsaNex.LobbyRules.Tests;

public class ViewTests : GameTest
{
	/// <summary>
	/// The test grid of 99 over the default grid of 49 shown in the plugin test, about 2.02.
	/// </summary>
	const float Scale = 99f / 49;
	static CameraMovement Camera => Object.FindObjectOfType<CameraMovement>();
	/// <summary>
	/// FindObjectsOfTypeAll also returns inactive canvases, and Single fails the test if a name is
	/// missing or repeated.
	/// </summary>
	static float Distance(string canvas) => UnityEngine.Resources.FindObjectsOfTypeAll<Canvas>().Single(c => c.name == canvas).planeDistance;
	static float Sea => Object.FindObjectsOfType<MeshRenderer>().Single(r => r.name == "Sea").transform.localScale.x;
	static float Clouds => Object.FindObjectsOfType<MeshRenderer>().Single(r => r.name == "Cloud Shadows").transform.localScale.x;

	[Fact]
	public void BigIslandsWidenTheViewUntilTheMatchEnds()
	{
		Rules("lobbyrules.islandGrid=99");
		Game.StartMatch();
		Assert.Equal(60 * Scale, Camera.baseHorizontalBound, 3);
		// The near canvases spread from 0.3 x 6 x scale to 1.3 times that; the camera floor rises by 1.5 times the furthest.
		var nearest = 0.3f * 6 * Scale;
		Assert.Equal(nearest, Distance("Selection"), 3);
		// Hud sits at game depth 0.6, a third of the way from 0.3 to 1.2, so it lands at 1 + 0.3 x
		// 0.3 / 0.9 = 1.1 times the nearest.
		Assert.Equal(nearest * (1 + 0.3f * 0.3f / 0.9f), Distance("Hud"), 3);
		Assert.Equal(nearest * 1.3f, Distance("Popups"), 3);
		Assert.Equal(nearest * 1.3f * 1.25f, Distance("Backdrop"), 3);
		Assert.Equal(8 + nearest * 1.3f * 1.5f, Camera.minHeight, 3);
		Assert.Equal(0.5f, Distance("Hud Tooltips"));
		Assert.Equal(0.2f, Distance("Loading Screen"));
		Assert.Equal(100f, Distance("Menu"));
		Assert.Equal(40 * Scale, Sea, 3);
		Assert.Equal(30f, Clouds);

		Game.Rejoin();
		Assert.Equal(60 * Scale, Camera.baseHorizontalBound, 3);
		Assert.Equal(nearest, Distance("Selection"), 3);
		Assert.Equal(40 * Scale, Sea, 3);

		Game.EndMatch();
		// After the match every scaled value is back at its plain number, such as Selection at 0.3
		// and the sea at 40.
		Assert.Equal((60f, 8f, 0.3f, 0.6f, 1.2f, 5f, 40f), (Camera.baseHorizontalBound, Camera.minHeight, Distance("Selection"),
			Distance("Hud"), Distance("Popups"), Distance("Backdrop"), Sea));
	}

	[Fact]
	public void FocusViewsKeepANormalIslandsDistance()
	{
		Rules("lobbyrules.islandGrid=99");
		Game.StartMatch();
		var island = Game.islands[1];
		var normal = Camera.Position(new CameraMovement.Focus(island.center, 24.5f, 0f, false));
		// 24.5 is half of 49, and the offset per unit of width is 1.2 up and 0.9 back, giving 29.4
		// up and 22.05 back.
		Assert.Equal(island.center + new float3(0, 24.5f * 1.2f, -24.5f * 0.9f), normal);
		Assert.Equal(normal, Camera.Position(new CameraMovement.Focus(island, 0f, false)));
		// A focus narrower than a normal island is left alone.
		Assert.Equal(new float3(0, 12, -9), Camera.Position(new CameraMovement.Focus(default, 10, 0f, false)));
		Game.EndMatch();
		Assert.Equal(island.center + new float3(0, 49.5f * 1.2f, -49.5f * 0.9f), Camera.Position(new CameraMovement.Focus(island, 0f, false)));
	}

	[Fact]
	public void TheConfigKeepsTheGamesFocusAndSea()
	{
		// Bind with the plugin's section and keys returns its existing entries, and the finally
		// block turns them back on for later tests.
		var entries = new[] { "NormalCameraDistance", "WidenSea" }.Select(key => Plugin.Config.Bind("Big islands", key, true, "")).ToArray();
		try
		{
			foreach (var entry in entries) entry.Value = false;
			Rules("lobbyrules.islandGrid=99");
			Game.StartMatch();
			Assert.Equal(49.5f * 1.2f, Camera.Position(new CameraMovement.Focus(Game.islands[0], 0f, false)).y, 3);
			Assert.Equal(40f, Sea);
			Assert.Equal(60 * Scale, Camera.baseHorizontalBound, 3);
		}
		finally
		{
			foreach (var entry in entries) entry.Value = true;
		}
	}

	[Fact]
	public void TheDiceMoveOutWithTheUiAndKeepTheirSize()
	{
		var harvest = Object.FindObjectOfType<HarvestInterface>();
		var holder = harvest.dicesHolder;
		Rules("lobbyrules.islandGrid=99");
		Game.StartMatch();
		harvest.CreateDices();
		// After a second call the holder is still scaled by the factor once, not twice.
		harvest.CreateDices();
		// The game's depth 0.4 maps as the near canvases do: 0.3 .. 1.2 to nearest .. 1.3 x nearest.
		var factor = 0.3f * 6 * Scale * (1 + 0.3f * 0.1f / 0.9f) / 0.4f;
		Assert.Equal(0.4f * factor, holder.localPosition.z, 3);
		Assert.Equal(-0.1f * factor, holder.localPosition.y, 3);
		Assert.Equal(0.02f * factor, holder.localScale.x, 3);
		Game.EndMatch();
		harvest.CreateDices();
		Assert.Equal((0.4f, 0.02f), (holder.localPosition.z, holder.localScale.x));
	}
}
