// Stand-in for Il2CppInterop's native array wrappers.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public abstract class Il2CppArrayBase<T> : Il2CppObjectBase;
