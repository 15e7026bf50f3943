using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace MelsaNex.LobbyRules;

/// <summary>
/// How many steps a soldier's path search may take before it gives up.
///
/// The game's limit, 4000 steps, is compiled into the Burst library as a compare against the limit
/// minus one. This finds both places that compare and writes a new limit into their 32 bit operand,
/// all of them or none.
/// </summary>
static class CombatPathLimit
{
	/// <summary>
	/// The game's own limit. Reset writes it back, and the operands hold it minus one until the
	/// first write.
	/// </summary>
	private const int GameLimit = 4000;
	private static readonly byte[] Signature = { 0x3D, 0x9F, 0x0F, 0x00, 0x00, 0x8D, 0x40, 0x01 };
	/// <summary>
	/// Addresses of the two 32 bit operands. This stays null when the search failed, and the search
	/// runs only once.
	/// </summary>
	private unsafe static byte*[] _sites;
	private static int _current = GameLimit;
	private static bool _searched;

	[DllImport("kernel32", CharSet = CharSet.Unicode)]
	private static extern IntPtr GetModuleHandleW(string name);

	[DllImport("kernel32", CharSet = CharSet.Unicode)]
	private static extern IntPtr LoadLibraryW(string path);

	[DllImport("kernel32")]
	private static extern bool VirtualProtect(IntPtr address, UIntPtr size, uint protect, out uint old);

	[DllImport("kernel32")]
	private static extern IntPtr GetCurrentProcess();

	[DllImport("kernel32")]
	private static extern bool FlushInstructionCache(IntPtr process, IntPtr address, UIntPtr size);

	/// <summary>The game's limit times the square of the board side over the game's side, so the
	/// searched area grows with the board.</summary>
	internal static void Set(int side, int gameSide)
	{
		// The limit grows only on boards larger than the game's. For example, side 128 on a game
		// side of 64 gives 4000 × 2 × 2 = 16000 steps. A zero game side keeps the game's limit.
		Write(side > gameSide && gameSide > 0
			? (int)Math.Ceiling(GameLimit * ((double)side / gameSide) * ((double)side / gameSide))
			: GameLimit);
	}

	internal static void Reset() => Write(GameLimit);

	private unsafe static void Write(int limit)
	{
		// Nothing is done when the limit is unchanged, so resetting to the game's limit never
		// searches or loads the library.
		if (limit == _current) return;
		try
		{
			if (!_searched) Search();
			if (_sites is { Length: > 0 } sites)
			{
				// All of them or none: a value other than the one last written means the game changed.
				foreach (var site in sites)
					if (*(int*)site != _current - 1) { Plugin.L.LogWarning($"[combat] path limit: unexpected value {*(int*)site} (left as it is)"); return; }
				// Every site passes the check above before any is written, so one mismatch leaves
				// all of them untouched.
				foreach (var site in sites)
				{
					// 0x40 is PAGE_EXECUTE_READWRITE. The old protection is restored right after,
					// and the instruction cache is flushed so the processor does not run the old
					// operand.
					if (!VirtualProtect((IntPtr)site, (UIntPtr)4, 0x40, out var old)) throw new InvalidOperationException("VirtualProtect failed");
					*(int*)site = limit - 1;
					VirtualProtect((IntPtr)site, (UIntPtr)4, old, out _);
					FlushInstructionCache(GetCurrentProcess(), (IntPtr)site, (UIntPtr)4);
				}
				Plugin.L.LogInfo($"[combat] soldier path search limit {limit} steps (game {GameLimit})");
				// This is updated only after every site holds the new value, because the check
				// above compares against it next time.
				_current = limit;
			}
		}
		catch (Exception e) { Plugin.L.LogWarning($"[combat] path limit: {e.Message}"); }
	}

	private unsafe static void Search()
	{
		// Set first so that a failed search is not repeated on every write.
		_searched = true;
		var module = GetModuleHandleW("lib_burst_generated.dll");
		if (module == IntPtr.Zero)
			module = LoadLibraryW(Path.Combine(Application.dataPath, "Plugins", "x86_64", "lib_burst_generated.dll"));
		if (module == IntPtr.Zero) { Plugin.L.LogWarning("[combat] path limit: Burst library not found"); return; }
		var text = TextSection(module, out var size);
		var found = new List<IntPtr>();
		// `cmp eax, 3999` followed by `lea eax, [rax+1]`; the operand starts one byte in.
		for (int i = 0; i <= size - Signature.Length; i++)
		{
			if (text[i] != Signature[0]) continue;
			int j = 1;
			while (j < Signature.Length && text[i + j] == Signature[j]) j++;
			// The +1 skips the opcode byte, so the stored address points at the operand.
			if (j == Signature.Length) found.Add((IntPtr)text + i + 1);
		}
		// Anything other than exactly two matches leaves the game's limit in place.
		if (found.Count != 2)
		{
			Plugin.L.LogWarning($"[combat] path limit: found {found.Count} places instead of 2, game version changed? (not raised)");
			return;
		}
		_sites = new byte*[found.Count];
		for (int i = 0; i < found.Count; i++) _sites[i] = (byte*)found[i];
	}

	private unsafe static byte* TextSection(IntPtr module, out int size)
	{
		var dos = (byte*)module;
		// PE layout: 0x3C holds the offset of the PE header. After its 4 byte signature, the file
		// header gives the section count at +6 and the optional header size at +20. Section
		// headers start 24 bytes in, 40 bytes each.
		var pe = *(int*)(dos + 0x3C);
		var sections = *(ushort*)(dos + pe + 6);
		var optional = *(ushort*)(dos + pe + 20);
		var section = dos + pe + 24 + optional;
		for (int i = 0; i < sections; i++, section += 40)
		{
			if (section[0] != '.' || section[1] != 't' || section[2] != 'e' || section[3] != 'x' || section[4] != 't') continue;
			// The section size is read at +8 and its relative address at +12. Adding that address
			// to the module handle works because the image is mapped.
			size = *(int*)(section + 8);
			return dos + *(int*)(section + 12);
		}
		throw new InvalidOperationException("no .text section");
	}
}
