// Stand-in for the native host application's functions that Module1 calls (the C runtime's
// operator new and atexit, the native constructors, MFC's CArray and CString, std::list, and the
// COM variant helpers), not rebuilt here. Each does only the plain native work, on the layouts
// that Module1's offsets read. Compiled into the interop module as part of Module1.
using System;
using System.Runtime.InteropServices;

namespace SnagitCommonInterop
{
	internal unsafe partial class Module1
	{
		/// <summary>
		/// operator new: zeroed memory. One pointer more than asked for, so that a 64-bit pointer
		/// fits where the 32-bit layout keeps one in its last four bytes.
		/// </summary>
		internal static void* @new(uint size)
		{
			var memory = (byte*)Marshal.AllocHGlobal((int)size + IntPtr.Size);
			for (var i = 0; i < size + IntPtr.Size; i++)
			{
				memory[i] = 0;
			}
			return memory;
		}

		// The native constructors: the host's objects start zeroed, so each returns its memory.
		internal static GeneratedClasses.CEffectSettingsEdge* ConstructEffectSettingsEdge(GeneratedClasses.CEffectSettingsEdge* memory) => memory;
		internal static GeneratedClasses.CEffectSettingsFilter* ConstructEffectSettingsFilter(GeneratedClasses.CEffectSettingsFilter* memory) => memory;
		internal static GeneratedClasses.CEffectSettingsRotation* ConstructEffectSettingsRotation(GeneratedClasses.CEffectSettingsRotation* memory) => memory;
		internal static GeneratedClasses.CEffectSettingsScale* ConstructEffectSettingsScale(GeneratedClasses.CEffectSettingsScale* memory) => memory;
		internal static GeneratedClasses.CEffectSettingsShadow* ConstructEffectSettingsShadow(GeneratedClasses.CEffectSettingsShadow* memory) => memory;
		internal static GeneratedClasses.CEffectSettingsTrim* ConstructEffectSettingsTrim(GeneratedClasses.CEffectSettingsTrim* memory) => memory;
		internal static CVersatileCustomMessageBox* ConstructVersatileCustomMessageBox(CVersatileCustomMessageBox* memory) => memory;
		internal static GeneratedClasses.CAccessoryManagerInterop* ConstructAccessoryManagerInterop(GeneratedClasses.CAccessoryManagerInterop* memory) => memory;
		internal static GeneratedClasses.CShareHistoryInterop* ConstructShareHistoryInterop(GeneratedClasses.CShareHistoryInterop* memory) => memory;
		internal static GeneratedClasses.CToasterInterop* ConstructToasterInterop(GeneratedClasses.CToasterInterop* memory) => memory;

		/// <summary>
		/// CArray::Add: the data pointer sits in the 32-bit slot at 4, the count at 8 and the
		/// capacity at 12. A pointer that doesn't fit that slot, as in a 64-bit process, throws.
		/// </summary>
		internal static void Add(DirectionArray* array, WPFCommonControls.Direction direction)
		{
			var count = *(int*)((byte*)array + ArraySizeOffset);
			var data = (int*)*(int*)((byte*)array + ArrayDataOffset);
			if (count == *(int*)((byte*)array + 12))
			{
				var capacity = Math.Max(4, count * 2);
				var grown = (int*)Marshal.AllocHGlobal(capacity * sizeof(int));
				for (var i = 0; i < count; i++)
				{
					grown[i] = data[i];
				}
				*(int*)((byte*)array + ArrayDataOffset) = checked((int)(long)grown);
				*(int*)((byte*)array + 12) = capacity;
				Marshal.FreeHGlobal((IntPtr)data);
				data = grown;
			}
			data[count] = (int)direction;
			*(int*)((byte*)array + ArraySizeOffset) = count + 1;
		}

		/// <summary>
		/// std::list of ids, its head at 36: each node holds the next node's pointer, then the id.
		/// </summary>
		internal static bool ListContains(std.ListBase* list, uint id)
		{
			for (var node = GetListHead(list); node != null; node = *(std.ListNode**)node)
			{
				if (*(uint*)((byte*)node + IntPtr.Size) == id)
				{
					return true;
				}
			}
			return false;
		}

		internal static void ClearList(std.ListBase* list)
		{
			var node = GetListHead(list);
			while (node != null)
			{
				var next = *(std.ListNode**)node;
				Marshal.FreeHGlobal((IntPtr)node);
				node = next;
			}
			SetListHead(list, null);
		}

		internal static void SwapListBase(std.ListBase* list, std.ListBase* other)
		{
			var head = GetListHead(list);
			SetListHead(list, GetListHead(other));
			SetListHead(other, head);
		}

		/// <summary>
		/// atexit: the function runs when the process exits.
		/// </summary>
		internal static int _atexit_m(delegate*<void> function)
		{
			var address = (IntPtr)function;
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)address)();
			return 0;
		}

		// Destructors of the native globals; the stand-in host has none.
		internal static void Cleanup1() { }
		internal static void Cleanup2() { }
		internal static void Cleanup3() { }
		internal static void Cleanup4() { }
		internal static void Cleanup5() { }
		internal static void Cleanup6() { }
		internal static void Cleanup7() { }
		internal static void Cleanup8() { }
		internal static void Cleanup9() { }
		internal static void Cleanup10() { }
		internal static void Cleanup11() { }

		/// <summary>
		/// A stand-in CSimpleStringW is a pointer to a NUL-terminated UTF-16 string.
		/// </summary>
		internal static int GetLength(ATL.CSimpleStringW* source)
		{
			var length = 0;
			while (((char*)source)[length] != '\0')
			{
				length++;
			}
			return length;
		}

		internal static char* GetString(ATL.CSimpleStringW* source) => (char*)source;

		internal static sbyte* NewArray(uint size) => (sbyte*)Marshal.AllocHGlobal((int)size);

		internal static void DeleteArray(sbyte* array) => Marshal.FreeHGlobal((IntPtr)array);

		/// <summary>
		/// A VARIANT is 16 bytes, its type in the first two; VT_EMPTY is 0.
		/// </summary>
		internal static void VariantInit(tagVARIANT* variant) => *(ushort*)variant = 0;

		internal static int VariantCopy(tagVARIANT* destination, tagVARIANT* source)
		{
			((long*)destination)[0] = ((long*)source)[0];
			((long*)destination)[1] = ((long*)source)[1];
			return 0;
		}

		internal static void _com_issue_error(int hr)
		{
			throw new COMException($"HRESULT 0x{hr:X8}", hr);
		}
	}
}
