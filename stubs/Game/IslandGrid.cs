// Stand-in for the game's island: its generation parameters, a small generator, and the native nature
// layer the game keeps for it (at Pointer + 296; the layer's tile array at + 16, changed byte at + 32;
// the array's tile count at + 24, its 8-byte tiles from + 32: flag byte, then the kind as an int).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

namespace DiceKingdoms.Game;

public static class IslandGeneration
{
	public struct Parameters
	{
		public HardLimit hardLimit;
		public Altitude altitude;
		public InnerCliffs innerCliffs;
		public Nature nature;

		public struct HardLimit { public int radius; }
		public struct Altitude { public float distanceVerticalScale; }
		public struct InnerCliffs { public int2 numberMains; }
		public struct Nature { public Features trees, rocks; public Fish fish; }
		public struct Features { public Gaussian count; }
		public struct Fish { public float maximumDistance; public int maxCount; }
		public struct Gaussian { public float average, deviation; }
	}
}

public sealed unsafe class IslandGrid : MonoBehaviour
{
	internal const int Forest = 1, Rock = 2, FishTile = 5;

	public IslandGeneration.Parameters generationParameters;
	public int2 size;
	/// <summary>Where the island's middle lies on the map.</summary>
	internal float3 center;
	public int HillGroups, Forests, Rocks, Fish;

	public IslandGrid()
	{
		Pointer = (IntPtr)NativeMemory.AllocZeroed(304);
		*(IntPtr*)(Pointer + 296) = (IntPtr)NativeMemory.AllocZeroed(40);
	}

	byte* Layer => *(byte**)(Pointer + 296);

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Awake() { }

	/// <summary>Lays out land, hills, forests, rocks and fish from the parameters, the same for the same seed.</summary>
	internal void Generate(int seed)
	{
		var p = generationParameters;
		var rng = new System.Random(seed);
		var tiles = size.x * size.y;
		var array = (byte*)NativeMemory.AllocZeroed((nuint)(32 + 8 * tiles));
		*(int*)(array + 24) = tiles;
		*(IntPtr*)(Layer + 16) = (IntPtr)array;
		HillGroups = rng.Next(p.innerCliffs.numberMains.x, p.innerCliffs.numberMains.y + 1);
		var radius = p.hardLimit.radius;
		Place(array, rng, Forest, Sample(rng, p.nature.trees.count), radius);
		Place(array, rng, Rock, Sample(rng, p.nature.rocks.count), radius);
		// Fish lie in the sea within the fish distance of the shore, about one tile in three, up to the cap.
		var fish = 0;
		for (var i = 0; i < tiles && fish < p.nature.fish.maxCount; i++)
		{
			var d = Distance(i);
			if (d > radius && d <= radius + p.nature.fish.maximumDistance && rng.Next(3) == 0)
			{
				Set(array, i, FishTile);
				fish++;
			}
		}
		Layer[32] = 1;
		UpdateNatureVisuals();
	}

	static int Sample(System.Random rng, IslandGeneration.Parameters.Gaussian g)
		=> Math.Max(0, (int)Math.Round(g.average + g.deviation * Math.Sqrt(-2 * Math.Log(1 - rng.NextDouble())) * Math.Cos(2 * Math.PI * rng.NextDouble())));

	void Place(byte* array, System.Random rng, int kind, int count, int radius)
	{
		for (var tries = 0; count > 0 && tries < 100 * size.x * size.y; tries++)
		{
			var i = rng.Next(size.x * size.y);
			if (Distance(i) > radius || array[32 + 8 * i] != 0) continue;
			Set(array, i, kind);
			count--;
		}
	}

	float Distance(int i) => MathF.Sqrt(MathF.Pow(i % size.x - size.x / 2, 2) + MathF.Pow(i / size.x - size.y / 2, 2));

	static void Set(byte* array, int i, int kind)
	{
		array[32 + 8 * i] = 1;
		*(int*)(array + 32 + 8 * i + 4) = kind;
	}

	/// <summary>Shows what the nature layer holds, when it has changed.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void UpdateNatureVisuals()
	{
		var array = *(byte**)(Layer + 16);
		if (array == null || Layer[32] == 0) return;
		Forests = Rocks = Fish = 0;
		for (var i = 0; i < *(int*)(array + 24); i++)
		{
			if (array[32 + 8 * i] == 0) continue;
			switch (*(int*)(array + 32 + 8 * i + 4))
			{
				case Forest: Forests++; break;
				case Rock: Rocks++; break;
				case FishTile: Fish++; break;
			}
		}
		Layer[32] = 0;
	}
}
