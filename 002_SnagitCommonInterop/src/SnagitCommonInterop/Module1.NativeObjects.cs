using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using SnagitCommonDotNet;
using SnagitCommonDotNet.EffectVms;
using SnagitCommonDotNet.Utilities;
using TechSmith.DependencyInjection.Dependency;
using WPFCommonControls;
using System.Diagnostics;
#pragma warning disable 1591

namespace SnagitCommonInterop
{

	internal unsafe partial class Module1
	{
		[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]

		[SuppressUnmanagedCodeSecurity]
		internal static extern void delete(void* pointer, uint size);

		[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]

		[SuppressUnmanagedCodeSecurity]
		internal static extern void delete(void* pointer);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("mfc140u.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint = "?AfxThrowInvalidArgException@@YGXXZ")]
		internal static extern void AfxThrowInvalidArgException();

		/// <summary>
		/// A native COLORREF (0x00BBGGRR) to the view models' opaque colour.
		/// </summary>
		internal static System.Drawing.Color FromColorRef(int colorRef)
		{
			return System.Drawing.Color.FromArgb(colorRef & 0xFF, (colorRef >> 8) & 0xFF, (colorRef >> 16) & 0xFF);
		}

		/// <summary>
		/// The view models' colour to a native COLORREF (0x00BBGGRR); alpha is dropped.
		/// </summary>
		internal static int ToColorRef(System.Drawing.Color color)
		{
			return color.R | (color.G << 8) | (color.B << 16);
		}

		internal static SnagitCommonDotNet.EffectVms.EffectColorReplacement ToManaged(GeneratedClasses.CEffectColorReplacement* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectColorReplacement();
			// Colors are stored natively as 32-bit ints and converted through FromColorRef; the
			// reverse direction uses ToColorRef.
			dest.OldColor = FromColorRef(*((int*)((byte*)source + 8)));
			dest.NewColor = FromColorRef(*((int*)((byte*)source + 12)));
			dest.ColorReplacementMode = (SnagitCommonDotNet.EffectVms.ColorReplacementMode)(*((int*)((byte*)source + 16)));
			// This double sits at offset 24 rather than 20 because doubles are aligned to 8 bytes.
			dest.ColorAccuracy = *((double*)((byte*)source + 24));
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsEdge* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsEdge source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsEdge* dest;
			// The 64 bytes must match the native object size. The same number is passed to delete
			// so that the sized delete frees exactly what was allocated.
			GeneratedClasses.CEffectSettingsEdge* memory = ((GeneratedClasses.CEffectSettingsEdge*)@new(64u));
			bool constructed = false;
			// The constructed flag is set only after the constructor returns, so if construction
			// throws, the finally block releases the raw allocation. A null allocation yields a
			// null result, and the field writes that follow would then fault.
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsEdge(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 64u);
				}
			}
			*((double*)((byte*)dest + 8)) = source.Size;
			*((double*)((byte*)dest + 16)) = source.SizeMaximum;
			*((int*)((byte*)dest + 24)) = (int)source.Type;
			if (source.Directions != null)
			{
				int index = 0;
				if (index < source.Directions.Count)
				{
					// The Directions array is embedded at offset 28 of the native edge object, not
					// pointed to. Each managed direction is appended to it in list order.
					DirectionArray* directions = (DirectionArray*)((byte*)dest + 28);
					do
					{
						Add(directions, source.Directions[index]);
						index = index + 1;
					} while (index < source.Directions.Count);
				}
			}
			*((int*)((byte*)dest + 48)) = (int)source.BevelDirection;
			*((int*)((byte*)dest + 52)) = ToColorRef(source.Border);
			*((int*)((byte*)dest + 56)) = (int)ToNative(source.Shadow);
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		/// <summary>
		/// Reads the native edge into a new view model. Border and Shadow come back as converted
		/// values, while SizeMaximum is not read back.
		/// </summary>
		internal static SnagitCommonDotNet.EffectVms.EffectSettingsEdge ToManaged(GeneratedClasses.CEffectSettingsEdge* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsEdge();
			dest.Size = *((double*)((byte*)source + 8));
			dest.Type = (SnagitCommonDotNet.EffectVms.EdgeType)(*((int*)((byte*)source + 24)));
			// Ensures there is a collection to append to. Elements are added to whatever the new
			// view model already holds, not to a cleared list.
			if (dest.Directions == null)
			{
				dest.Directions = new ObservableCollection<Direction>();
			}
			if (dest.Directions != null)
			{
				int index = 0;
				// The loop count at offset 36 is the same field the inner check reads, so the
				// check only fires if the count changes during the loop.
				while (index < *((int*)((byte*)source + 36)))
				{
					// The bounds check reads the count from the array at offset 28, so its count
					// field sits at 36 and its data pointer at 32; a negative or past-end index
					// raises the native invalid-argument exception and stops the copy.
					if (index < 0 || index >= *((int*)((byte*)source + 28 + ArraySizeOffset)))
					{
						AfxThrowInvalidArgException();
						break;
					}
					// Each Direction element is 4 bytes, so element 3 sits 12 bytes past the data
					// pointer. The pointer is stored as a 32-bit int, so this layout assumes a
					// 32-bit process.
					GeneratedEnums.Direction.Direction* direction = (GeneratedEnums.Direction.Direction*)(index * 4 + *((int*)((byte*)source + 28 + ArrayDataOffset)));
					dest.Directions.Add((Direction)(*((int*)direction)));
					index = index + 1;
				}
			}
			dest.BevelDirection = (Direction)(*((int*)((byte*)source + 48)));
			dest.Border = FromColorRef(*((int*)((byte*)source + 52)));
			// Offset 56 holds the shadow pointer as a 32-bit int; a zero value yields a null
			// Shadow.
			dest.Shadow = ToManaged((GeneratedClasses.CEffectSettingsShadow*)(*((int*)((byte*)source + 56))));
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsFilter* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsFilter source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsFilter* dest;
			GeneratedClasses.CEffectSettingsFilter* memory = ((GeneratedClasses.CEffectSettingsFilter*)@new(16u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsFilter(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 16u);
				}
			}
			*((int*)((byte*)dest + 8)) = (int)source.CurrentFilterType;
			*((int*)((byte*)dest + 12)) = source.Intensity;
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsFilter ToManaged(GeneratedClasses.CEffectSettingsFilter* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsFilter();
			dest.CurrentFilterType = (SnagitCommonDotNet.EffectVms.FilterType)(*((int*)((byte*)source + 8)));
			dest.Intensity = *((int*)((byte*)source + 12));
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsRotation* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsRotation source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsRotation* dest;
			GeneratedClasses.CEffectSettingsRotation* memory = ((GeneratedClasses.CEffectSettingsRotation*)@new(16u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsRotation(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 16u);
				}
			}
			*((int*)((byte*)dest + 8)) = source.Angle;
			*((bool*)((byte*)dest + 12)) = source.ResizeImage;
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsRotation ToManaged(GeneratedClasses.CEffectSettingsRotation* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsRotation();
			dest.Angle = *((int*)((byte*)source + 8));
			// Native bools are single bytes; any non-zero byte reads as true.
			dest.ResizeImage = *((byte*)source + 12) != 0;
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsScale* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsScale source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsScale* dest;
			GeneratedClasses.CEffectSettingsScale* memory = ((GeneratedClasses.CEffectSettingsScale*)@new(32u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsScale(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 32u);
				}
			}
			*((int*)((byte*)dest + 8)) = (int)source.EffectScaleType;
			*((bool*)((byte*)dest + 12)) = source.KeepAspectRatio;
			*((int*)((byte*)dest + 16)) = source.TargetWidth;
			*((int*)((byte*)dest + 20)) = source.TargetHeight;
			*((int*)((byte*)dest + 24)) = source.ScalePercentageWidth;
			*((int*)((byte*)dest + 28)) = source.ScalePercentageHeight;
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsScale ToManaged(GeneratedClasses.CEffectSettingsScale* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsScale();
			dest.EffectScaleType = (SnagitCommonDotNet.EffectVms.ScaleType)(*((int*)((byte*)source + 8)));
			dest.KeepAspectRatio = *((byte*)source + 12) != 0;
			dest.TargetWidth = *((int*)((byte*)source + 16));
			dest.TargetHeight = *((int*)((byte*)source + 20));
			dest.ScalePercentageWidth = *((int*)((byte*)source + 24));
			dest.ScalePercentageHeight = *((int*)((byte*)source + 28));
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsShadow* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsShadow source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsShadow* dest;
			GeneratedClasses.CEffectSettingsShadow* memory = ((GeneratedClasses.CEffectSettingsShadow*)@new(20u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsShadow(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 20u);
				}
			}
			*((int*)((byte*)dest + 8)) = source.Size;
			*((int*)((byte*)dest + 12)) = ToColorRef(source.Color);
			*((int*)((byte*)dest + 16)) = (int)source.Direction;
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsShadow ToManaged(GeneratedClasses.CEffectSettingsShadow* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsShadow();
			dest.Size = *((int*)((byte*)source + 8));
			dest.Color = FromColorRef(*((int*)((byte*)source + 12)));
			dest.Direction = (WPFCommonControls.Direction)(*((int*)((byte*)source + 16)));
			return dest;
		}

		internal static GeneratedClasses.CEffectSettingsTrim* ToNative(SnagitCommonDotNet.EffectVms.EffectSettingsTrim source)
		{
			if (source == null)
			{
				return null;
			}
			GeneratedClasses.CEffectSettingsTrim* dest;
			GeneratedClasses.CEffectSettingsTrim* memory = ((GeneratedClasses.CEffectSettingsTrim*)@new(28u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					dest = ConstructEffectSettingsTrim(memory);
					constructed = true;
				}
				else
				{
					dest = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 28u);
				}
			}
			*((bool*)((byte*)dest + 8)) = source.AutoTrim;
			*((int*)((byte*)dest + 12)) = source.Left;
			*((int*)((byte*)dest + 16)) = source.Top;
			*((int*)((byte*)dest + 20)) = source.Right;
			*((int*)((byte*)dest + 24)) = source.Bottom;
			*((int*)((byte*)dest + 4)) = (int)source.EffectType;
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsTrim ToManaged(GeneratedClasses.CEffectSettingsTrim* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsTrim();
			dest.AutoTrim = *((byte*)source + 8) != 0;
			dest.Left = *((int*)((byte*)source + 12));
			dest.Top = *((int*)((byte*)source + 16));
			dest.Right = *((int*)((byte*)source + 20));
			dest.Bottom = *((int*)((byte*)source + 24));
			return dest;
		}

		internal static SnagitCommonDotNet.EffectVms.EffectSettingsWatermark ToManaged(GeneratedClasses.CEffectSettingsWatermark* source)
		{
			if (source == null)
			{
				return null;
			}
			var dest = new SnagitCommonDotNet.EffectVms.EffectSettingsWatermark();
			// The path is an ATL string embedded at offset 8 and converted to a managed string.
			dest.FilePath = MarshalString((ATL.CStringW*)((byte*)source + 8));
			dest.HorizontalOffset = *((double*)((byte*)source + 16));
			dest.VerticalOffset = *((double*)((byte*)source + 24));
			dest.ImageScale = *((double*)((byte*)source + 32));
			dest.Emboss = *((byte*)source + 40) != 0;
			dest.EmbossDirection = (Direction)(*((int*)((byte*)source + 44)));
			dest.EmbossDepth = *((double*)((byte*)source + 48));
			// Offsets 56 to 58 hold three packed one-byte bools, and the 4-byte color follows at
			// 60.
			dest.Overlay = *((byte*)source + 56) != 0;
			dest.SmoothScale = *((byte*)source + 57) != 0;
			dest.UseTransparentColor = *((byte*)source + 58) != 0;
			dest.TransparentColor = FromColorRef(*((int*)((byte*)source + 60)));
			return dest;
		}

		/// <summary>
		/// Fractional sizes are truncated toward zero by the int cast, so 10.9 by 5.2 becomes 10 by
		/// 5.
		/// </summary>
		internal static CSize* ToNative(CSize* result, System.Windows.Size source)
		{
			*((int*)result) = (int)source.Width;
			*((int*)((byte*)result + 4)) = (int)source.Height;
			return result;
		}

		internal static int GetSize(CArray* instance)
		{
			return *((int*)((byte*)instance + ArraySizeOffset));
		}

		internal static int GetSize(DirectionArray* instance)
		{
			return *((int*)((byte*)instance + ArraySizeOffset));
		}

		/// <summary>
		/// Valid indices run from 0 up to the count at offset 8, exclusive. Anything outside that
		/// raises the native invalid-argument exception, and null is returned only if that call
		/// comes back.
		/// </summary>
		internal static GeneratedEnums.Direction.Direction* ElementAt(DirectionArray* instance, int nIndex)
		{
			if (nIndex >= 0 && nIndex < *((int*)((byte*)instance + ArraySizeOffset)))
			{
				return (GeneratedEnums.Direction.Direction*)(nIndex * 4 + *((int*)((byte*)instance + ArrayDataOffset)));
			}
			AfxThrowInvalidArgException();
			return null;
		}

		internal static GeneratedEnums.Direction.Direction* GetAt(DirectionArray* instance, int nIndex)
		{
			if (nIndex >= 0 && nIndex < *((int*)((byte*)instance + ArraySizeOffset)))
			{
				return (GeneratedEnums.Direction.Direction*)(nIndex * 4 + *((int*)((byte*)instance + ArrayDataOffset)));
			}
			AfxThrowInvalidArgException();
			return null;
		}

		internal static CSize* ConstructSize(CSize* result, int initCX, int initCY)
		{
			*((int*)result) = initCX;
			*((int*)((byte*)result + 4)) = initCY;
			return result;
		}

		/// <summary>
		/// Width is right minus left, so a rectangle from 10 to 30 is 20 wide. Reversed edges give
		/// a negative width.
		/// </summary>
		internal static int GetWidth(CRect* instance)
		{
			return *((int*)((byte*)instance + 8)) - *((int*)instance);
		}

		internal static int GetHeight(CRect* instance)
		{
			return *((int*)((byte*)instance + 12)) - *((int*)((byte*)instance + 4));
		}

		internal static CRect* ConstructRect(CRect* result, int l, int t, int r, int b)
		{
			*((int*)result) = l;
			*((int*)((byte*)result + 4)) = t;
			*((int*)((byte*)result + 8)) = r;
			*((int*)((byte*)result + 12)) = b;
			return result;
		}

		internal static IVersatileCustomMessageBox* CopyMessageBoxInterface(IVersatileCustomMessageBox* result, IVersatileCustomMessageBox* other)
		{
			return result;
		}

		internal static IVersatileCustomMessageBox* AssignMessageBoxInterface(IVersatileCustomMessageBox* result, IVersatileCustomMessageBox* other)
		{
			return result;
		}

		/// <summary>
		/// Offset 4 of the data holds the second string. The message box is stored in the rooted
		/// handle at offset 12, which disposes any previous box.
		/// </summary>
		internal static void InitializeMessageBox(CVersatileCustomMessageBox* instance, VersatileCustomMessageBoxData* data)
		{
			var messageBox = new SnagitCommonDotNet.Utilities.VersatileCustomMessageBox(MarshalString((ATL.CStringW*)data), MarshalString((ATL.CStringW*)((byte*)data + 4)));
			ResetMessageBox((msclr.AutoMessageBoxRoot*)((byte*)instance + 12), messageBox);
		}

		/// <summary>
		/// Buttons are allowed by default. The native list at offset 16 is consulted only when its
		/// count at offset 52 is non-zero, so an empty list permits every id.
		/// </summary>
		internal static void QueryButton(CVersatileCustomMessageBox* instance, uint id, ref bool allowed)
		{
			allowed = true;
			if (*((int*)((byte*)instance + 52)) != 0)
			{
				allowed = ListContains(((std.ListBase*)((byte*)instance + 16)), id);
			}
		}

		internal static SnagitCommonDotNet.Utilities.VersatileCustomMessageBox GetMessageBox(msclr.AutoMessageBoxRoot* instance)
		{
			return GetRootTarget((MessageBoxRoot*)instance);
		}

		internal static SnagitCommonDotNet.Utilities.VersatileCustomMessageBox GetMessageBoxConst(msclr.AutoMessageBoxRoot* instance)
		{
			return GetRootTarget((MessageBoxRoot*)instance);
		}

		internal static msclr.AutoMessageBoxRoot* AssignMessageBox(msclr.AutoMessageBoxRoot* result, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox _right)
		{
			ResetMessageBox(result, _right);
			return result;
		}

		internal static msclr.AutoMessageBoxRoot* ConstructMessageBoxRoot(msclr.AutoMessageBoxRoot* result, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox _ptr)
		{
			// The handle keeps the managed box reachable from native memory until FreeRoot
			// releases it. Its IntPtr is stored in the first pointer slot.
			IntPtr pointer = (IntPtr)GCHandle.Alloc(_ptr);
			*((GCHandle**)result) = (GCHandle*)pointer.ToPointer();
			return result;
		}

		/// <summary>
		/// The proxy is created lazily on the first request and cached in the handle at offset 4.
		/// Later calls return that same proxy, even if a different pNativeTarget is passed.
		/// </summary>
		internal static CVersatileCustomMessageBox.delegate_proxy_type GetDelegateProxy(msclr.delegate_map.@internal.DelegateProxyFactory* factory, CVersatileCustomMessageBox* pNativeTarget)
		{
			DelegateProxyRoot* proxyRoot = (DelegateProxyRoot*)((byte*)factory + 4);
			if (GetProxyConst(proxyRoot) == null)
			{
				SetProxy(proxyRoot, new CVersatileCustomMessageBox.delegate_proxy_type(pNativeTarget));
			}
			return GetProxyConst(proxyRoot);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool ListHasHead(std.List* list)
		{
			return *((int*)((byte*)list + 36)) != 0;
		}

		internal static std.List* DestroyList(std.List* list, void* unused)
		{
			ClearList(((std.ListBase*)list));
			return list;
		}

		internal static void DestructList(std.List* list)
		{
			ClearList(((std.ListBase*)list));
		}

		internal static std.List* ConstructList(std.List* list)
		{
			*((std.ListNode**)((byte*)list + 36)) = null;
			return list;
		}

		[SecuritySafeCritical]
		internal static SnagitCommonDotNet.Utilities.VersatileCustomMessageBox GetRootTarget(MessageBoxRoot* instance)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			return (SnagitCommonDotNet.Utilities.VersatileCustomMessageBox)handle.Target;
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal static void FreeRoot(MessageBoxRoot* instance)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			handle.Free();
			*((GCHandle**)instance) = null;
		}

		internal static MessageBoxRoot* ConstructRoot(MessageBoxRoot* result, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox t)
		{
			IntPtr pointer = (IntPtr)GCHandle.Alloc(t);
			*((GCHandle**)result) = (GCHandle*)pointer.ToPointer();
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool HasMessageBox(msclr.AutoMessageBoxRoot* instance)
		{
			return GetRootTarget(((MessageBoxRoot*)instance)) != null;
		}

		internal static msclr.AutoMessageBoxRoot* AssignMessageBoxFrom(msclr.AutoMessageBoxRoot* result, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox _right)
		{
			ResetMessageBox(result, _right);
			return result;
		}

		[SecuritySafeCritical]
		internal static CVersatileCustomMessageBox.delegate_proxy_type GetProxy(DelegateProxyRoot* instance)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			return (CVersatileCustomMessageBox.delegate_proxy_type)handle.Target;
		}

		[SecuritySafeCritical]
		internal static CVersatileCustomMessageBox.delegate_proxy_type GetProxyConst(DelegateProxyRoot* instance)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			return (CVersatileCustomMessageBox.delegate_proxy_type)handle.Target;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static DelegateProxyRoot* SetProxy(DelegateProxyRoot* instance, CVersatileCustomMessageBox.delegate_proxy_type t)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			handle.Target = t;
			return instance;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static void FreeProxy(DelegateProxyRoot* instance)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			handle.Free();
			*((GCHandle**)instance) = null;
		}

		[SecuritySafeCritical]
		[DebuggerStepThrough]
		internal static DelegateProxyRoot* ConstructProxyRoot(DelegateProxyRoot* instance)
		{
			IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
			*((GCHandle**)instance) = (GCHandle*)pointer.ToPointer();
			return instance;
		}

		internal static std.ListNode* GetListHead(std.ListBase* list)
		{
			return *((std.ListNode**)((byte*)list + 36));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsListEmpty(std.ListBase* list)
		{
			return *((int*)((byte*)list + 36)) == 0;
		}

		internal static void DestructListBase(std.ListBase* list)
		{
			ClearList(list);
		}

		internal static std.ListBase* ConstructListBase(std.ListBase* list)
		{
			*((std.ListNode**)((byte*)list + 36)) = null;
			return list;
		}

		/// <summary>
		/// If the new box is the one already held, nothing happens, so it is not disposed and then
		/// reused. Otherwise the old box is disposed when it implements IDisposable, and only then
		/// is the new target stored.
		/// </summary>
		internal static void ResetMessageBox(msclr.AutoMessageBoxRoot* instance, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox _new_ptr)
		{
			if (GetRootTarget(((MessageBoxRoot*)instance)) != _new_ptr)
			{
				if (GetRootTarget(((MessageBoxRoot*)instance)) != null)
				{
					IDisposable disposable = GetRootTarget(((MessageBoxRoot*)instance)) as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				SetRootTarget(((MessageBoxRoot*)instance), _new_ptr);
			}
		}

		internal static void SetListHead(std.ListBase* list, std.ListNode* _Ptr)
		{
			*((std.ListNode**)((byte*)list + 36)) = _Ptr;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsListHeadSelf(std.ListBase* list)
		{
			// This check is true only when the head pointer refers back to the list object itself.
			return *((std.ListBase**)((byte*)list + 36)) == list;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static MessageBoxRoot* SetRootTarget(MessageBoxRoot* instance, SnagitCommonDotNet.Utilities.VersatileCustomMessageBox t)
		{
			IntPtr pointer = (IntPtr)(*((GCHandle**)instance));
			GCHandle handle = (GCHandle)pointer;
			handle.Target = t;
			return instance;
		}

		internal static void* ListAsVoid(std.ListBase* list)
		{
			return list;
		}

		internal static uint* ForwardUInt(uint* _Arg)
		{
			return _Arg;
		}

		internal static void SwapList(std.List* list, std.List* _Right)
		{
			SwapListBase(((std.ListBase*)list), ((std.ListBase*)_Right));
		}

		internal static void* ListBaseAsVoid(std.ListBase* instance)
		{
			return instance;
		}

		internal static std.List* ForwardList(std.List* _Arg)
		{
			return _Arg;
		}

		internal static std.ListBase* ForwardListBase(std.ListBase* _Arg)
		{
			return _Arg;
		}

		/// <summary>
		/// The 56 bytes match the native message box layout, which ends with the count field at
		/// offset 52.
		/// </summary>
		internal static IVersatileCustomMessageBox* CreateVersatileCustomMessageBox()
		{
			CVersatileCustomMessageBox* messageBox;
			CVersatileCustomMessageBox* memory = ((CVersatileCustomMessageBox*)@new(56u));
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					messageBox = ConstructVersatileCustomMessageBox(memory);
					constructed = true;
				}
				else
				{
					messageBox = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 56u);
				}
			}
			return ((IVersatileCustomMessageBox*)messageBox);
		}

		/// <summary>
		/// Each of these methods registers a native cleanup routine to run at module exit. Exit
		/// handlers usually run in reverse order of registration.
		/// </summary>
		internal static void RegisterCleanup1()
		{
			_atexit_m((delegate*<void>)(&Cleanup1));
		}

		internal static void RegisterCleanup2()
		{
			_atexit_m((delegate*<void>)(&Cleanup2));
		}

		internal static void RegisterCleanup3()
		{
			_atexit_m((delegate*<void>)(&Cleanup3));
		}

		internal static void RegisterCleanup4()
		{
			_atexit_m((delegate*<void>)(&Cleanup4));
		}

		internal static void RegisterCleanup5()
		{
			_atexit_m((delegate*<void>)(&Cleanup5));
		}

		internal static void RegisterCleanup6()
		{
			_atexit_m((delegate*<void>)(&Cleanup6));
		}

		internal static void RegisterCleanup7()
		{
			_atexit_m((delegate*<void>)(&Cleanup7));
		}

		internal static void RegisterCleanup8()
		{
			_atexit_m((delegate*<void>)(&Cleanup8));
		}

		internal static void RegisterCleanup9()
		{
			_atexit_m((delegate*<void>)(&Cleanup9));
		}

		internal static void RegisterCleanup10()
		{
			_atexit_m((delegate*<void>)(&Cleanup10));
		}

		internal static void RegisterCleanup11()
		{
			_atexit_m((delegate*<void>)(&Cleanup11));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a managed controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		/// <summary>
		/// The native controller pointer is wrapped so that managed code can resolve it by
		/// interface. A later registration of the same interface may replace this one, depending on
		/// the container.
		/// </summary>
		internal static void RegisterAccessoryManagerController(GeneratedClasses.IAccessoryManagerController* controller)
		{
			DependencyContainer.RegisterInstance<global::AccessoryManager.IAccessoryManagerController>(new ManagedAccessoryManagerControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a managed controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterShareHistoryController(GeneratedClasses.IShareHistoryController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.IShareHistoryController>(new ManagedShareHistoryControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a managed controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterToasterController(GeneratedClasses.IToasterController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.IToasterController>(new ManagedToasterControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterAppUtilsController(GeneratedClasses.IAppUtilsController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.Utilities.IAppUtilsController>(new ManagedAppUtilsControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterIPCNotifyController(GeneratedClasses.IIPCNotifyController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.Utilities.IIPCNotifyController>(new ManagedIPCNotifyControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterRedirect(GeneratedClasses.IRedirect* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.Utilities.IRedirect>(new ManagedRedirectParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterTrackerbirdController(GeneratedClasses.ITrackerbirdController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.Trackerbird.ITrackerbirdController>(new ManagedTrackerbirdControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a managed controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterProgramOutputManagerController(GeneratedClasses.IProgramOutputManagerController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.ProgramOutput.IProgramOutputManagerController>(new ManagedProgramOutputManagerControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterFeatureSwitchController(GeneratedClasses.IFeatureSwitchController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.FeatureSwitch.IFeatureSwitchController>(new ManagedFeatureSwitchControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterIdentityController(GeneratedClasses.IIdentityController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.FeatureSwitch.IIdentityController>(new ManagedIdentityControllerParameterWrapper(controller));
		}
	}

	/// <summary>
	/// In order for managed clients to setup a controller as the one to use in the DependencyContainer, they need to register it, but that requires passing
	/// pointers to native classes, which can't happen directly. This module is here for helping to wrap the managed controller to allow it to be registered nicely.
	/// </summary>
	internal unsafe partial class Module1
	{
		internal static void RegisterAboutDialogController(GeneratedClasses.IAboutDialogController* controller)
		{
			DependencyContainer.RegisterInstance<SnagitCommonDotNet.About.IAboutDialogController>(new ManagedAboutDialogControllerParameterWrapper(controller));
		}
	}

	internal unsafe partial class Module1
	{
		/// <summary>
		/// Allocates and constructs the 8-byte native interop object. If construction throws, the
		/// raw memory is freed, and allocation failure returns null. The caller owns the result.
		/// </summary>
		internal static GeneratedClasses.IAccessoryManagerInterop* CreateAccessoryManagerInterop()
		{
			GeneratedClasses.CAccessoryManagerInterop* retval;
			GeneratedClasses.CAccessoryManagerInterop* memory = (GeneratedClasses.CAccessoryManagerInterop*)@new(8u);
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					retval = ConstructAccessoryManagerInterop(memory);
					constructed = true;
				}
				else
				{
					retval = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 8u);
				}
			}
			return ((GeneratedClasses.IAccessoryManagerInterop*)retval);
		}
	}

	internal unsafe partial class Module1
	{
		internal static GeneratedClasses.IShareHistoryInterop* CreateShareHistoryInterop()
		{
			GeneratedClasses.CShareHistoryInterop* retval;
			GeneratedClasses.CShareHistoryInterop* memory = (GeneratedClasses.CShareHistoryInterop*)@new(8u);
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					retval = ConstructShareHistoryInterop(memory);
					constructed = true;
				}
				else
				{
					retval = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 8u);
				}
			}
			return ((GeneratedClasses.IShareHistoryInterop*)retval);
		}
	}

	internal unsafe partial class Module1
	{
		internal static GeneratedClasses.IToasterInterop* CreateToasterInterop()
		{
			GeneratedClasses.CToasterInterop* retval;
			GeneratedClasses.CToasterInterop* memory = (GeneratedClasses.CToasterInterop*)@new(8u);
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					retval = ConstructToasterInterop(memory);
					constructed = true;
				}
				else
				{
					retval = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					delete(memory, 8u);
				}
			}
			return ((GeneratedClasses.IToasterInterop*)retval);
		}
	}
}
