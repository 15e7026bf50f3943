// Stand-in for the game's match camera: its panning bound, its floor, and where it stands to view a focus.
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

namespace DiceKingdoms.Game;

public sealed class CameraMovement : MonoBehaviour
{
	public float baseHorizontalBound = 60;
	public float minHeight = 8;

	/// <summary>Above and behind the focus, further away the wider it is.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public float3 Position(Focus focus) => focus.Position + new float3(0, focus.Radius * 1.2f, -focus.Radius * 0.9f);

	public readonly struct Focus
	{
		public float3 Position { get; }
		public float Radius { get; }
		public float EndTime { get; }
		public bool StopAfterEnd { get; }

		public Focus(float3 position, float radius, float endTime, bool stopAfterEnd)
		{
			Position = position;
			Radius = radius;
			EndTime = endTime;
			StopAfterEnd = stopAfterEnd;
		}

		/// <summary>The whole island in view: half its grid side, a tile being one unit.</summary>
		public Focus(IslandGrid grid, float endTime, bool stopAfterEnd) : this(grid.center, grid.size.x / 2f, endTime, stopAfterEnd) { }
	}
}
