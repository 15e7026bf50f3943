// Stand-in for UnityEngine.SceneManagement's scene handle: the default one, as an asset's, is not valid.
namespace UnityEngine.SceneManagement;

public readonly struct Scene(int handle)
{
	public bool IsValid() => handle != 0;
}
