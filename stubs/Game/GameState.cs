// Stand-in for the game itself: it boots its match scene and Burst library once, and plays matches of a few islands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using DiceKingdoms.Interface;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DiceKingdoms.Game;

public enum MatchPhase { Starting, Started, Rejoined, Reset, Ended }

public sealed class Island : MonoBehaviour
{
	public IslandGrid grid;
}

public sealed class GameState : MonoBehaviour
{
	const int IslandCount = 4;
	static GameState _instance;

	/// <summary>What the mod core follows of a match.</summary>
	public static event Action<MatchPhase> PhaseChanged;

	public Island islandPrefab;
	public readonly List<IslandGrid> islands = new();

	/// <summary>The running game, booted on first use.</summary>
	public static GameState Instance => _instance ??= Boot();

	static GameState Boot()
	{
		// Unity offers no public Scene constructor and no GameObject constructor that takes a
		// scene, since a new object there joins the active scene; here each object is given this
		// valid handle, or the default, invalid one.
		var scene = new Scene(1);
		var game = new GameObject("Game", scene).AddComponent<GameState>();
		// The prefab is an asset, in no scene. The game's own island: grid 49, its land radius 18.
		game.islandPrefab = new GameObject("Island prefab", default).AddComponent<Island>();
		var grid = game.islandPrefab.grid = game.islandPrefab.gameObject.AddComponent<IslandGrid>();
		grid.size = new int2(49, 49);
		grid.generationParameters.hardLimit.radius = 18;
		grid.generationParameters.altitude.distanceVerticalScale = 1;
		grid.generationParameters.innerCliffs.numberMains = new int2(2, 4);
		grid.generationParameters.nature.trees.count = new() { average = 12, deviation = 3 };
		grid.generationParameters.nature.rocks.count = new() { average = 6, deviation = 2 };
		grid.generationParameters.nature.fish = new() { maximumDistance = 4, maxCount = 12 };

		var camera = new GameObject("Main Camera", scene);
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraMovement>();
		var hud = AddCanvas("Hud", scene, null, RenderMode.ScreenSpaceCamera, 0.6f);
		AddCanvas("Selection", scene, null, RenderMode.ScreenSpaceCamera, 0.3f);
		AddCanvas("Popups", scene, null, RenderMode.ScreenSpaceCamera, 1.2f);
		AddCanvas("Backdrop", scene, null, RenderMode.ScreenSpaceCamera, 5f);
		AddCanvas("Hud Tooltips", scene, hud.transform, RenderMode.ScreenSpaceCamera, 0.5f);
		AddCanvas("Loading Screen", default, null, RenderMode.ScreenSpaceCamera, 0.2f);
		AddCanvas("Menu", scene, null, RenderMode.ScreenSpaceOverlay, 100f);
		var harvest = new GameObject("Harvest", scene).AddComponent<HarvestInterface>();
		harvest.dicesHolder = new GameObject("Dices", scene, camera.transform).transform;
		harvest.dicesHolder.localScale = new Vector3(0.02f, 0.02f, 0.02f);
		AddPlane("Sea", scene, "Ocean Water", 40);
		AddPlane("Cloud Shadows", scene, "Cloud Shadow", 30);
		AddPlane("Tree", scene, "Foliage", 0.2f);

		// Unity's Application.dataPath is read-only and filled in by the player itself; here the
		// game sets it before the Burst library is looked for under it.
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "DiceKingdoms_Data");
		Soldiers.LoadBurst();
		return game;
	}

	static Canvas AddCanvas(string name, Scene scene, Transform parent, RenderMode mode, float distance)
	{
		var canvas = new GameObject(name, scene, parent).AddComponent<Canvas>();
		canvas.renderMode = mode;
		canvas.planeDistance = distance;
		canvas.worldCamera = FindObjectOfType<Camera>();
		return canvas;
	}

	static void AddPlane(string name, Scene scene, string material, float scale)
	{
		var renderer = new GameObject(name, scene).AddComponent<MeshRenderer>();
		renderer.mesh = new Vector3(10, 0, 10);
		renderer.sharedMaterial = new Material { name = material };
		renderer.transform.localScale = new Vector3(scale, 1, scale);
	}

	public void StartMatch()
	{
		PhaseChanged?.Invoke(MatchPhase.Starting);
		SpawnIslands();
		PhaseChanged?.Invoke(MatchPhase.Started);
	}

	public void Rejoin() => PhaseChanged?.Invoke(MatchPhase.Rejoined);

	public void ResetMatch() => PhaseChanged?.Invoke(MatchPhase.Reset);

	public void EndMatch() => PhaseChanged?.Invoke(MatchPhase.Ended);

	/// <summary>Makes the match's islands from the prefab's grid, in a row a grid side and a half apart.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SpawnIslands()
	{
		islands.Clear();
		var x = 0f;
		for (var i = 0; i < IslandCount; i++)
		{
			var grid = new GameObject($"Island {i + 1}", gameObject.scene).AddComponent<IslandGrid>();
			grid.generationParameters = islandPrefab.grid.generationParameters;
			grid.size = islandPrefab.grid.size;
			grid.Awake();
			grid.center = new float3(x, 0, 0);
			x += grid.size.x * 1.5f;
			grid.Generate(1000 + i);
			islands.Add(grid);
		}
	}
}
