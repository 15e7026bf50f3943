// Stand-in for the game's harvest screen: the dice float in a holder in front of the camera.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DiceKingdoms.Interface;

public sealed class HarvestInterface : MonoBehaviour
{
	public Transform dicesHolder;

	/// <summary>Puts the holder at the game's depth in front of the camera for a new throw.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CreateDices() => dicesHolder.localPosition = new Vector3(0.05f, -0.1f, 0.4f);
}
