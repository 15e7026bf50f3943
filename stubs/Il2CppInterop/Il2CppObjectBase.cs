// Stand-in for Il2CppInterop's managed wrapper of a native IL2CPP object.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
	static long _next;

	/// <summary>The native object. Unique per object; a game type that has native data points it there.</summary>
	public IntPtr Pointer { get; protected set; } = (IntPtr)Interlocked.Increment(ref _next);
}
