// Stand-in for the game's Burst-compiled native library: a small PE file that the game writes and loads through
// kernel32, whose code compares a soldier's path search steps against the limit minus one, in two places.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DiceKingdoms.Game;

public static unsafe class Soldiers
{
	const int TextRva = 0x2000;
	// push rbp; mov rbp, rsp; mov eax, [rdi]; cmp eax, 3999; lea eax, [rax+1]; jge; mov eax, [rdi+4];
	// cmp eax, 3999; lea eax, [rax+1]; pop rbp; ret
	static readonly byte[] Code =
	{
		0x55, 0x48, 0x89, 0xE5, 0x8B, 0x07, 0x3D, 0x9F, 0x0F, 0x00, 0x00, 0x8D, 0x40, 0x01, 0x7D, 0x10,
		0x8B, 0x47, 0x04, 0x3D, 0x9F, 0x0F, 0x00, 0x00, 0x8D, 0x40, 0x01, 0x5D, 0xC3,
	};
	static readonly int[] Operands = { 7, 20 };

	/// <summary>The compares' operands in the loaded code.</summary>
	internal static IntPtr[] Sites;

	[DllImport("kernel32", CharSet = CharSet.Unicode)]
	static extern IntPtr LoadLibraryW(string path);

	internal static void LoadBurst()
	{
		var path = Path.Combine(Application.dataPath, "Plugins", "x86_64", "lib_burst_generated.dll");
		if (!File.Exists(path))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, Image());
		}
		var module = LoadLibraryW(path);
		if (module == IntPtr.Zero) throw new InvalidOperationException("Burst library not loaded: " + path);
		Sites = Operands.Select(o => module + TextRva + o).ToArray();
	}

	/// <summary>The steps a soldier's path search takes before it gives up, whichever compare stops it first.</summary>
	public static int PathSearchLimit => Math.Min(*(int*)Sites[0], *(int*)Sites[1]) + 1;

	/// <summary>A PE32+ image: headers, then .rdata and .text, each in a page of its own once mapped.</summary>
	static byte[] Image()
	{
		var image = new byte[0x600];
		var s = image.AsSpan();
		"MZ"u8.CopyTo(s);
		BinaryPrimitives.WriteInt32LittleEndian(s[0x3C..], 0x40);
		"PE\0\0"u8.CopyTo(s[0x40..]);
		BinaryPrimitives.WriteUInt16LittleEndian(s[0x44..], 0x8664);
		BinaryPrimitives.WriteUInt16LittleEndian(s[0x46..], 2);
		BinaryPrimitives.WriteUInt16LittleEndian(s[0x54..], 240);
		BinaryPrimitives.WriteUInt16LittleEndian(s[0x56..], 0x2022);
		BinaryPrimitives.WriteUInt16LittleEndian(s[0x58..], 0x20B);
		BinaryPrimitives.WriteInt32LittleEndian(s[0x78..], 0x1000);
		BinaryPrimitives.WriteInt32LittleEndian(s[0x7C..], 0x200);
		BinaryPrimitives.WriteInt32LittleEndian(s[0x90..], 0x3000);
		BinaryPrimitives.WriteInt32LittleEndian(s[0x94..], 0x200);
		Section(s[0x148..], ".rdata", 0x10, 0x1000, 0x200, 0x40000040);
		Section(s[0x170..], ".text", Code.Length, TextRva, 0x400, 0x60000020);
		"Burst paths"u8.CopyTo(s[0x200..]);
		Code.CopyTo(s[0x400..]);
		return image;
	}

	static void Section(Span<byte> header, string name, int size, int rva, int raw, uint flags)
	{
		System.Text.Encoding.ASCII.GetBytes(name).CopyTo(header);
		BinaryPrimitives.WriteInt32LittleEndian(header[8..], size);
		BinaryPrimitives.WriteInt32LittleEndian(header[12..], rva);
		BinaryPrimitives.WriteInt32LittleEndian(header[16..], 0x200);
		BinaryPrimitives.WriteInt32LittleEndian(header[20..], raw);
		BinaryPrimitives.WriteUInt32LittleEndian(header[36..], flags);
	}
}
