// Stand-in for the UI kit: its native dialogs draw on the game's overlay canvas; on this console they print the
// text and read the answer from standard input.
using System;
using System.Linq;
using UnityEngine;

namespace MelsaNex.UiKit;

public sealed class UiScope
{
	public readonly NativeUi Native = new();
}

public sealed class NativeUi
{
	public readonly Dialogs Dialogs = new();
}

public sealed class Dialogs
{
	/// <summary>Shows the question and runs the answer's callback; false, with nothing shown, while the game's UI is not up.</summary>
	public bool Confirm(string text, Action yes, Action no, string icon, string title)
	{
		if (!UnityEngine.Object.FindObjectsOfType<Canvas>().Any(c => c.renderMode == RenderMode.ScreenSpaceOverlay)) return false;
		Console.WriteLine($"[{icon}] {title ?? "Confirm"}: {text} (y/n)");
		if (Console.ReadLine()?.Trim().ToLowerInvariant() == "y") yes?.Invoke();
		else no?.Invoke();
		return true;
	}
}
