// Stand-in for the mod core's patcher: hands each patch on to Harmony.
using System;
using HarmonyLib;

namespace MelsaNex.ModCore.Tools;

public sealed class Patcher(string id)
{
	readonly Harmony _harmony = new(id);

	/// <summary>Patches at once; a null name is no patch.</summary>
	public void Patch(Type type, string method, Type patches, string prefix, string postfix)
		=> Switch(type, method, patches, prefix, postfix).On = true;

	/// <summary>A patch that is off until its switch is turned on.</summary>
	public PatchSwitch Switch(Type type, string method, Type patches, string prefix, string postfix)
		=> new(_harmony, AccessTools.Method(type, method) ?? throw new MissingMethodException(type.Name, method),
			Hook(patches, prefix), Hook(patches, postfix));

	static HarmonyMethod Hook(Type patches, string name)
		=> name == null ? null : new HarmonyMethod(AccessTools.Method(patches, name) ?? throw new MissingMethodException(patches.Name, name));
}

public sealed class PatchSwitch
{
	readonly Harmony _harmony;
	readonly System.Reflection.MethodBase _original;
	readonly HarmonyMethod _prefix, _postfix;
	bool _on;

	internal PatchSwitch(Harmony harmony, System.Reflection.MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix)
		=> (_harmony, _original, _prefix, _postfix) = (harmony, original, prefix, postfix);

	public bool On
	{
		get => _on;
		set
		{
			if (value == _on) return;
			_on = value;
			if (value) _harmony.Patch(_original, _prefix, _postfix);
			else
			{
				if (_prefix != null) _harmony.Unpatch(_original, _prefix.method);
				if (_postfix != null) _harmony.Unpatch(_original, _postfix.method);
			}
		}
	}
}
