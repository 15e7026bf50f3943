// Stand-in for UnityEngine's Vector3 and Unity.Mathematics' int2 and float3.
namespace UnityEngine
{
	public struct Vector3(float x, float y, float z)
	{
		public float x = x, y = y, z = z;
		/// <summary>
		/// Up to three decimals, unlike Unity's fixed-decimal text.
		/// </summary>
		public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
	}
}

namespace Unity.Mathematics
{
	public struct int2(int x, int y)
	{
		public int x = x, y = y;
	}

	public struct float3(float x, float y, float z)
	{
		public float x = x, y = y, z = z;
		public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
	}
}
