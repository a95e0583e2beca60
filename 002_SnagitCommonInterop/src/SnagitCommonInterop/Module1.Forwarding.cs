/*
 * Bridges native owner objects to managed implementation objects by keeping a GCHandle in a
 * pointer-sized slot inside each native object. The InitRoot and InitAutoRoot methods allocate the
 * handle and store it. AssignRoot, Reset, Assign and Attach swap the object the handle points to,
 * and FreeRoot releases the handle. Each forwarding method takes a native owner pointer, finds its
 * slot with RootOf, resolves the managed object with GetTarget, and calls the method of the same
 * name after turning native strings, arrays, handles and controller pointers into managed values.
 * The expected order is: init a root, then forward or reset, then free it once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

namespace SnagitCommonInterop;

internal partial class Module1
{
    /// <summary>
    /// The GCHandle slot sits this many bytes past the start of every native owner object that
    /// RootOf accepts; for an owner at address 0x2000, RootOf returns 0x2004.
    /// </summary>
    private const int ManagedRootOffset = 4;
    /// <summary>
    /// Both native array types keep a pointer to their element storage at byte 4 and an int element
    /// count at byte 8. CountOf and ElementsOf read these offsets directly.
    /// </summary>
    private const int ArrayDataOffset = 4;
    private const int ArraySizeOffset = 8;

    /// <summary>
    /// Each RootOf overload only does pointer arithmetic and never reads memory, so a null owner
    /// gives the address 4 rather than an error. The error appears only when GetTarget reads that
    /// address.
    /// </summary>
    private static unsafe AccessoryManagerRoot* RootOf(GeneratedClasses.CAccessoryManagerInterop* owner)
    {
        return (AccessoryManagerRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe ShareHistoryRoot* RootOf(GeneratedClasses.CShareHistoryInterop* owner)
    {
        return (ShareHistoryRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe ToasterRoot* RootOf(GeneratedClasses.CToasterInterop* owner)
    {
        return (ToasterRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe AppUtilsRoot* RootOf(GeneratedClasses.CDotNetAppUtils* owner)
    {
        return (AppUtilsRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe RegistryConfigRoot* RootOf(GeneratedClasses.CRegistryConfig* owner)
    {
        return (RegistryConfigRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe FeatureSwitchRoot* RootOf(GeneratedClasses.CFeatureSwitch* owner)
    {
        return (FeatureSwitchRoot*)((byte*)owner + ManagedRootOffset);
    }

    private static unsafe AboutDialogRoot* RootOf(GeneratedClasses.CAboutDialog* owner)
    {
        return (AboutDialogRoot*)((byte*)owner + ManagedRootOffset);
    }

    /// <summary>
    /// Takes void* so that one reader serves both AccessoryVmArray and AccessoryMenuItemArray. For
    /// an array at 0x1000, the count is the int stored at 0x1008. Nothing here checks for a
    /// negative count, but the loops that use it simply skip their body when the count is negative.
    /// </summary>
    private static unsafe int CountOf(void* array)
    {
        return *(int*)((byte*)array + ArraySizeOffset);
    }

    /// <summary>
    /// Reads the pointer stored at byte 4 and returns it as the start of a block of element
    /// pointers. Each element may itself be null, which ToManaged passes through.
    /// </summary>
    private static unsafe GeneratedClasses.CAccessoryVm** ElementsOf(AccessoryVmArray* array)
    {
        return *(GeneratedClasses.CAccessoryVm***)((byte*)array + ArrayDataOffset);
    }

    private static unsafe GeneratedClasses.CAccessoryMenuItem** ElementsOf(AccessoryMenuItemArray* array)
    {
        return *(GeneratedClasses.CAccessoryMenuItem***)((byte*)array + ArrayDataOffset);
    }

    /// <summary>
    /// A null element gives null. The view models carry no fields that are copied here.
    /// </summary>
    internal static unsafe AccessoryManager.AccessoryVm ToManaged(GeneratedClasses.CAccessoryVm* source)
    {
        // Keeping null as null means the managed list has one entry per native slot, so index i in
        // the list matches index i in the native array.
        if (source == null)
        {
            return null;
        }
        return new AccessoryManager.AccessoryVm();
    }

    /// <summary>
    /// Follows the same rule as the AccessoryVm overload: a null element gives null and any other
    /// element gives a fresh empty AccessoryMenuItem, so menu lists keep the native element count.
    /// </summary>
    internal static unsafe AccessoryManager.AccessoryMenuItem ToManaged(GeneratedClasses.CAccessoryMenuItem* source)
    {
        if (source == null)
        {
            return null;
        }
        return new AccessoryManager.AccessoryMenuItem();
    }

    /// <summary>
    /// Rebuilds the GCHandle from the IntPtr already stored in the root and changes its Target in
    /// place. No new handle is allocated, so the value held by the native side stays valid. The
    /// root must already hold a handle from InitRoot or InitAutoRoot, because GCHandle.FromIntPtr
    /// throws on a zero value, and that zero is what FreeRoot leaves behind.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ScreencastInfoDialogRoot* AssignRoot(ScreencastInfoDialogRoot* root, SnagitCommonDotNet.ScreencastInfoDialog target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe AboutDialogRoot* AssignRoot(AboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe FeatureSwitchRoot* AssignRoot(FeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe RegistryConfigRoot* AssignRoot(RegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe AppUtilsRoot* AssignRoot(AppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ToasterRoot* AssignRoot(ToasterRoot* root, SnagitCommonDotNet.IToasterInterop target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ShareHistoryRoot* AssignRoot(ShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    /// <summary>
    /// Reset relies on this overload, like the others, to store a new target. Passing null leaves
    /// the handle allocated but empty, which IsValid then reports as false.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe AccessoryManagerRoot* AssignRoot(AccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop target)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)root);
        handle.Target = target;
        return root;
    }

    internal static unsafe void CopyConstruct(std.ValueHolder* target, std.ValueHolder* source)
    {
        CopyConstruct((std.ValueHolderBase*)target, (std.ValueHolderBase*)source);
    }

    internal static unsafe std.ValueHolderBase* CopyConstruct(std.ValueHolderBase* target, std.ValueHolderBase* source)
    {
        return target;
    }

    internal static unsafe std.ValueHolder* Forward(std.ValueHolder* value)
    {
        return value;
    }

    internal static unsafe std.ValueHolderBase* Forward(std.ValueHolderBase* value)
    {
        return value;
    }

    internal static unsafe GeneratedClasses.IAccessoryManagerInterop* CopyConstruct(GeneratedClasses.IAccessoryManagerInterop* target, GeneratedClasses.IAccessoryManagerInterop* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IShareHistoryInterop* CopyConstruct(GeneratedClasses.IShareHistoryInterop* target, GeneratedClasses.IShareHistoryInterop* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IToasterInterop* CopyConstruct(GeneratedClasses.IToasterInterop* target, GeneratedClasses.IToasterInterop* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IDotNetAppUtils* CopyConstruct(GeneratedClasses.IDotNetAppUtils* target, GeneratedClasses.IDotNetAppUtils* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IRegistryConfig* CopyConstruct(GeneratedClasses.IRegistryConfig* target, GeneratedClasses.IRegistryConfig* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IFeatureSwitch* CopyConstruct(GeneratedClasses.IFeatureSwitch* target, GeneratedClasses.IFeatureSwitch* source)
    {
        return target;
    }

    internal static unsafe GeneratedClasses.IAboutDialog* CopyConstruct(GeneratedClasses.IAboutDialog* target, GeneratedClasses.IAboutDialog* source)
    {
        return target;
    }

    /// <summary>
    /// The char count is taken as given and no terminator is searched for, so embedded nulls are
    /// kept. The string constructor copies the chars, so the native buffer may be released once
    /// this returns. A count of 0 gives an empty string, and a count of 3 over "abcd" gives "abc".
    /// </summary>
    internal static unsafe string MarshalString(char* source, uint count)
    {
        // The uint count could exceed what the string constructor accepts: 2147483648 fails this
        // test and throws before any char is read.
        if (count > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }
        return new string(source, 0, (int)count);
    }

    /// <summary>
    /// The length and the buffer pointer come from the ATL CSimpleStringW accessors. The result is
    /// a managed copy, so later changes to the CStringW do not affect it.
    /// </summary>
    internal static unsafe string MarshalString(ATL.CStringW* source)
    {
        uint length = (uint)GetLength((ATL.CSimpleStringW*)source);
        char* chars = GetString((ATL.CSimpleStringW*)source);
        // GetLength returns a signed length that is cast to uint, so a negative length such as -1
        // becomes 4294967295 and is rejected here instead of reaching the string constructor.
        if (length > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }
        return new string(chars, 0, (int)length);
    }

    /// <summary>
    /// Follows the COM rule that a negative HRESULT means failure. Zero and positive codes such as
    /// S_OK and S_FALSE return without any action, and only failures are passed on to
    /// _com_issue_error.
    /// </summary>
    internal static void CheckError(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// Builds a new VARIANT in uninitialised storage as a copy of source, and returns the same
    /// pointer so callers can chain the construction.
    /// </summary>
    internal static unsafe _variant_t* ConstructVariant(_variant_t* variant, _variant_t* source)
    {
        // VariantCopy clears its destination before copying, so the destination must first be set
        // to an empty VARIANT. Otherwise leftover bytes in the storage would be treated as a value
        // to release.
        VariantInit((tagVARIANT*)variant);
        // A failed copy is raised through _com_issue_error rather than returned, so a caller that
        // gets the pointer back has a successfully copied value.
        int hr = VariantCopy((tagVARIANT*)variant, (tagVARIANT*)source);
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
        return variant;
    }

    /// <summary>
    /// Every forwarding method below has this shape: RootOf finds the slot, GetTarget casts the
    /// handle target to the interface, and the call passes arguments through. If the handle target
    /// is null, the call throws NullReferenceException.
    /// </summary>
    internal static unsafe void SetCurrentShareType(GeneratedClasses.CAccessoryManagerInterop* manager, GeneratedEnums.DocumentShareType.DocumentShareType documentShareType)
    {
        GetTarget(RootOf(manager)).SetCurrentShareType(documentShareType);
    }

    /// <summary>
    /// Converts the native view model array into a managed list of the same length, then hands the
    /// whole list to the target in one call.
    /// </summary>
    internal static unsafe void LoadAccessories(GeneratedClasses.CAccessoryManagerInterop* manager, AccessoryVmArray* accessories)
    {
        List<AccessoryManager.AccessoryVm> list = new List<AccessoryManager.AccessoryVm>();
        // The count and the element pointer are read from native memory again on each pass. An
        // array with a count of 0 still produces a call with an empty list.
        for (int i = 0; i < CountOf(accessories); i++)
        {
            list.Add(ToManaged(ElementsOf(accessories)[i]));
        }
        GetTarget(RootOf(manager)).LoadAccessories(list);
    }

    /// <summary>
    /// Same conversion as LoadAccessories, but for the second array, which goes to LoadMyPlaces.
    /// </summary>
    internal static unsafe void LoadMyPlaces(GeneratedClasses.CAccessoryManagerInterop* manager, AccessoryVmArray* myPlaces)
    {
        List<AccessoryManager.AccessoryVm> list = new List<AccessoryManager.AccessoryVm>();
        for (int i = 0; i < CountOf(myPlaces); i++)
        {
            list.Add(ToManaged(ElementsOf(myPlaces)[i]));
        }
        GetTarget(RootOf(manager)).LoadMyPlaces(list);
    }

    /// <summary>
    /// The menu list is built before the id string is marshalled. If the id length is rejected by
    /// MarshalString, the exception is thrown after the list is built, and UpdateAccessoryMenu is
    /// not called.
    /// </summary>
    internal static unsafe void UpdateAccessoryMenu(GeneratedClasses.CAccessoryManagerInterop* manager, ATL.CStringW* accessoryId, AccessoryMenuItemArray* menuItems)
    {
        List<AccessoryManager.AccessoryMenuItem> list = new List<AccessoryManager.AccessoryMenuItem>();
        for (int i = 0; i < CountOf(menuItems); i++)
        {
            list.Add(ToManaged(ElementsOf(menuItems)[i]));
        }
        GetTarget(RootOf(manager)).UpdateAccessoryMenu(MarshalString(accessoryId), list);
    }

    /// <summary>
    /// U1 marshals each bool as a single byte, matching a one-byte native bool. The same attribute
    /// appears on every bool parameter and return value here.
    /// </summary>
    internal static unsafe void SetOutputAsyncState(GeneratedClasses.CAccessoryManagerInterop* manager, [MarshalAs(UnmanagedType.U1)] bool isAsync)
    {
        GetTarget(RootOf(manager)).SetOutputAsyncState(isAsync);
    }

    internal static unsafe void StartOutputProgress(GeneratedClasses.CAccessoryManagerInterop* manager, [MarshalAs(UnmanagedType.U1)] bool bIsContinuous, [MarshalAs(UnmanagedType.U1)] bool bCanCancel)
    {
        GetTarget(RootOf(manager)).StartOutputProgress(bIsContinuous, bCanCancel);
    }

    /// <summary>
    /// The progress value goes through unchanged. No range is enforced on this side.
    /// </summary>
    internal static unsafe void ReportOutputProgress(GeneratedClasses.CAccessoryManagerInterop* manager, int progress)
    {
        GetTarget(RootOf(manager)).ReportOutputProgress(progress);
    }

    internal static unsafe void FinishOutputProgress(GeneratedClasses.CAccessoryManagerInterop* manager)
    {
        GetTarget(RootOf(manager)).FinishOutputProgress();
    }

    internal static unsafe void ShowFinishPreset(GeneratedClasses.CAccessoryManagerInterop* manager, [MarshalAs(UnmanagedType.U1)] bool bShow)
    {
        GetTarget(RootOf(manager)).ShowFinishPreset(bShow);
    }

    internal static unsafe void SetActiveAccessory(GeneratedClasses.CAccessoryManagerInterop* manager, ATL.CStringW* id)
    {
        GetTarget(RootOf(manager)).SetActiveAccessory(MarshalString(id));
    }

    /// <summary>
    /// A new parameter wrapper is created around the native controller pointer on every call, so
    /// the managed side receives an object and not a raw pointer. The app data path is copied into
    /// a managed string.
    /// </summary>
    internal static unsafe void CreateShareHistoryWindow(GeneratedClasses.CShareHistoryInterop* shareHistory, GeneratedClasses.IShareHistoryController* pShareHistoryController, ATL.CStringW* appDataDir)
    {
        GetTarget(RootOf(shareHistory)).CreateShareHistoryWindow(new ManagedShareHistoryControllerParameterWrapper(pShareHistoryController), MarshalString(appDataDir));
    }

    /// <summary>
    /// The bitmap handle is only wrapped as an IntPtr holding the same address. No bitmap data is
    /// copied, so the native handle must stay valid for as long as the target uses it.
    /// </summary>
    internal static unsafe void AddShareEvent(GeneratedClasses.CShareHistoryInterop* shareHistory, ATL.CStringW* documentName, ATL.CStringW* destinationName, ATL.CStringW* destinationLink, void* documentHBitmap)
    {
        IntPtr bitmap = new IntPtr(documentHBitmap);
        // The three strings are marshalled left to right. If any one is rejected, the exception
        // stops the call before AddShareEvent runs.
        GetTarget(RootOf(shareHistory)).AddShareEvent(MarshalString(documentName), MarshalString(destinationName), MarshalString(destinationLink), bitmap);
    }

    internal static unsafe void SaveShareHistory(GeneratedClasses.CShareHistoryInterop* shareHistory)
    {
        GetTarget(RootOf(shareHistory)).SaveShareHistory();
    }

    internal static unsafe void LoadShareHistory(GeneratedClasses.CShareHistoryInterop* shareHistory)
    {
        GetTarget(RootOf(shareHistory)).LoadShareHistory();
    }

    /// <summary>
    /// As with share history, the controller pointer reaches the target inside a freshly built
    /// wrapper.
    /// </summary>
    internal static unsafe void CreateToasterControls(GeneratedClasses.CToasterInterop* toaster, GeneratedClasses.IToasterController* pToasterController)
    {
        GetTarget(RootOf(toaster)).CreateToasterControls(new ManagedToasterControllerParameterWrapper(pToasterController));
    }

    /// <summary>
    /// The icon is passed as the same handle value wrapped in an IntPtr. The title, body and
    /// clipboard strings are copied in argument order before ShowToaster is called.
    /// </summary>
    internal static unsafe void ShowToaster(GeneratedClasses.CToasterInterop* toaster, ATL.CStringW* title, ATL.CStringW* body, void* iconHandle, [MarshalAs(UnmanagedType.U1)] bool bCanBeClicked, ATL.CStringW* clipboardStr, [MarshalAs(UnmanagedType.U1)] bool bIsFromOutput)
    {
        IntPtr icon = new IntPtr(iconHandle);
        GetTarget(RootOf(toaster)).ShowToaster(MarshalString(title), MarshalString(body), icon, bCanBeClicked, MarshalString(clipboardStr), bIsFromOutput);
    }

    internal static unsafe void EnsureApplication(GeneratedClasses.CDotNetAppUtils* appUtils)
    {
        GetTarget(RootOf(appUtils)).EnsureApplication();
    }

    /// <summary>
    /// The language code arrives as a CStringW and is passed on as a managed copy, and the target
    /// interprets its format.
    /// </summary>
    internal static unsafe void SetUICulture(GeneratedClasses.CDotNetAppUtils* appUtils, ATL.CStringW* languageCode)
    {
        GetTarget(RootOf(appUtils)).SetUICulture(MarshalString(languageCode));
    }

    /// <summary>
    /// The theme number is forwarded as a plain int, with no validation here.
    /// </summary>
    internal static unsafe void LoadThemes(GeneratedClasses.CDotNetAppUtils* appUtils, int themeNum)
    {
        GetTarget(RootOf(appUtils)).LoadThemes(themeNum);
    }

    internal static unsafe void InitializeColorPicker(GeneratedClasses.CDotNetAppUtils* appUtils, GeneratedEnums.ColorPickerMode.ColorPickerMode defaultMode)
    {
        GetTarget(RootOf(appUtils)).InitializeColorPicker(defaultMode);
    }

    internal static unsafe void ReloadColorPickerMyColors(GeneratedClasses.CDotNetAppUtils* appUtils)
    {
        GetTarget(RootOf(appUtils)).ReloadColorPickerMyColors();
    }

    /// <summary>
    /// The overloads differ only by enum type. A BoolItem key reaches the bool getter, and an
    /// IntItem key reaches the int getter of the same target.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetValue(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.BoolItem.BoolItem item)
    {
        return GetTarget(RootOf(config)).GetValue(item);
    }

    internal static unsafe int GetValue(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.IntItem.IntItem item)
    {
        return GetTarget(RootOf(config)).GetValue(item);
    }

    internal static unsafe void SetValue(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.BoolItem.BoolItem item, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        GetTarget(RootOf(config)).SetValue(item, value);
    }

    internal static unsafe void SetValue(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.IntItem.IntItem item, int value)
    {
        GetTarget(RootOf(config)).SetValue(item, value);
    }

    /// <summary>
    /// The StringItem setter is the only registry method here that marshals a string, copying the
    /// value before the call.
    /// </summary>
    internal static unsafe void SetValue(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.StringItem.StringItem item, ATL.CStringW* value)
    {
        GetTarget(RootOf(config)).SetValue(item, MarshalString(value));
    }

    /// <summary>
    /// Both enums are forwarded as they are, and the target decides how the path and the root
    /// combine.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool KeyExists(GeneratedClasses.CRegistryConfig* config, GeneratedEnums.RegistryKeyPath.RegistryKeyPath keyPath, GeneratedEnums.RegistryKeyRoot.RegistryKeyRoot keyRoot)
    {
        return GetTarget(RootOf(config)).KeyExists(keyPath, keyRoot);
    }

    /// <summary>
    /// Wraps the native feature switch controller so the target holds a managed object.
    /// </summary>
    internal static unsafe void SetFsController(GeneratedClasses.CFeatureSwitch* featureSwitch, GeneratedClasses.IFeatureSwitchController* controller)
    {
        GetTarget(RootOf(featureSwitch)).SetFsController(new ManagedFeatureSwitchControllerParameterWrapper(controller));
    }

    /// <summary>
    /// Uses a different wrapper type from SetFsController, around an identity controller pointer,
    /// although it is sent to the same feature switch target.
    /// </summary>
    internal static unsafe void SetIdentityFsController(GeneratedClasses.CFeatureSwitch* featureSwitch, GeneratedClasses.IIdentityController* controller)
    {
        GetTarget(RootOf(featureSwitch)).SetIdentityFsController(new ManagedIdentityControllerParameterWrapper(controller));
    }

    internal static unsafe void OnFeatureSwitchesUpdated(GeneratedClasses.CFeatureSwitch* featureSwitch)
    {
        GetTarget(RootOf(featureSwitch)).OnFeatureSwitchesUpdated();
    }

    /// <summary>
    /// The parent window handle becomes an IntPtr with the same value, so the target can use it as
    /// an owner handle.
    /// </summary>
    internal static unsafe void ShowAboutDialog(GeneratedClasses.CAboutDialog* aboutDialog, void* parentHandle)
    {
        IntPtr parent = new IntPtr(parentHandle);
        GetTarget(RootOf(aboutDialog)).ShowAboutDialog(parent);
    }

    /// <summary>
    /// Hands the buffer's pointer to the caller and clears the field. A later Destroy then passes
    /// null to DeleteArray instead of freeing memory the caller now owns.
    /// </summary>
    internal static unsafe sbyte* Release(msclr.interop.details.CharBuffer* buffer)
    {
        sbyte* chars = *(sbyte**)buffer;
        *(sbyte**)buffer = null;
        return chars;
    }

    /// <summary>
    /// Reads the pointer without changing ownership, so the buffer still frees it in Destroy.
    /// </summary>
    internal static unsafe sbyte* Get(msclr.interop.details.CharBuffer* buffer)
    {
        return *(sbyte**)buffer;
    }

    /// <summary>
    /// Frees whatever pointer the buffer currently holds, which is null after Release.
    /// </summary>
    internal static unsafe void Destroy(msclr.interop.details.CharBuffer* buffer)
    {
        DeleteArray(*(sbyte**)buffer);
    }

    /// <summary>
    /// Stores a fresh array of the requested size in the buffer's first field, so Get, Release and
    /// Destroy all work on that pointer.
    /// </summary>
    internal static unsafe msclr.interop.details.CharBuffer* Init(msclr.interop.details.CharBuffer* buffer, uint size)
    {
        *(sbyte**)buffer = NewArray(size);
        return buffer;
    }

    /// <summary>
    /// An auto root has the same layout as the plain root, with the handle IntPtr in its first
    /// bytes. The cast therefore lets the plain GetTarget read it.
    /// </summary>
    internal static unsafe SnagitCommonDotNet.About.IAboutDialog GetTarget(msclr.AutoAboutDialogRoot* root)
    {
        return GetTarget((AboutDialogRoot*)root);
    }

    /// <summary>
    /// Assignment on an auto root goes through Reset, so the previous target is disposed when a
    /// different object is stored.
    /// </summary>
    internal static unsafe msclr.AutoAboutDialogRoot* Assign(msclr.AutoAboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// Allocates a normal GCHandle, which keeps the target alive until FreeRoot, and stores its
    /// IntPtr in the root. Any value already in the slot is overwritten without being freed.
    /// </summary>
    internal static unsafe msclr.AutoAboutDialogRoot* InitAutoRoot(msclr.AutoAboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch GetTarget(msclr.AutoFeatureSwitchRoot* root)
    {
        return GetTarget((FeatureSwitchRoot*)root);
    }

    internal static unsafe msclr.AutoFeatureSwitchRoot* Assign(msclr.AutoFeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoFeatureSwitchRoot* InitAutoRoot(msclr.AutoFeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe SnagitCommonDotNet.Registry.IRegistryConfig GetTarget(msclr.AutoRegistryConfigRoot* root)
    {
        return GetTarget((RegistryConfigRoot*)root);
    }

    internal static unsafe msclr.AutoRegistryConfigRoot* Assign(msclr.AutoRegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoRegistryConfigRoot* InitAutoRoot(msclr.AutoRegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe SnagitCommonDotNet.Utilities.IDotNetAppUtils GetTarget(msclr.AutoAppUtilsRoot* root)
    {
        return GetTarget((AppUtilsRoot*)root);
    }

    internal static unsafe msclr.AutoAppUtilsRoot* Assign(msclr.AutoAppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoAppUtilsRoot* InitAutoRoot(msclr.AutoAppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe SnagitCommonDotNet.IToasterInterop GetTarget(msclr.AutoToasterRoot* root)
    {
        return GetTarget((ToasterRoot*)root);
    }

    internal static unsafe msclr.AutoToasterRoot* Assign(msclr.AutoToasterRoot* root, SnagitCommonDotNet.IToasterInterop right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoToasterRoot* InitAutoRoot(msclr.AutoToasterRoot* root, SnagitCommonDotNet.IToasterInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe SnagitCommonDotNet.IShareHistoryInterop GetTarget(msclr.AutoShareHistoryRoot* root)
    {
        return GetTarget((ShareHistoryRoot*)root);
    }

    internal static unsafe msclr.AutoShareHistoryRoot* Assign(msclr.AutoShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoShareHistoryRoot* InitAutoRoot(msclr.AutoShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    internal static unsafe AccessoryManager.IAccessoryManagerInterop GetTarget(msclr.AutoAccessoryManagerRoot* root)
    {
        return GetTarget((AccessoryManagerRoot*)root);
    }

    internal static unsafe msclr.AutoAccessoryManagerRoot* Assign(msclr.AutoAccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop right)
    {
        Reset(root, right);
        return root;
    }

    internal static unsafe msclr.AutoAccessoryManagerRoot* InitAutoRoot(msclr.AutoAccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    /// <summary>
    /// Reads the stored IntPtr, turns it back into a GCHandle and casts its Target. A null target
    /// gives null, and a zero slot throws inside GCHandle.FromIntPtr.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.About.IAboutDialog GetTarget(AboutDialogRoot* root)
    {
        return (SnagitCommonDotNet.About.IAboutDialog)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    /// <summary>
    /// Frees the handle and then zeroes the slot. The zero is what later calls find, so GetTarget
    /// and AssignRoot throw instead of using a released handle. Call it once for each handle that
    /// InitRoot or InitAutoRoot allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(AboutDialogRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    /// <summary>
    /// Performs the same write as InitAutoRoot for the plain root type. Calling it twice on one
    /// root allocates a second handle and loses the first.
    /// </summary>
    internal static unsafe AboutDialogRoot* InitRoot(AboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    /// <summary>
    /// Reports false both when the handle target is null, for example after Reset with null, and
    /// when the target is a null interface value. A root that was already freed throws instead of
    /// returning false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoAboutDialogRoot* root)
    {
        return GetTarget((AboutDialogRoot*)root) != null;
    }

    /// <summary>
    /// Behaves exactly like Assign: both go through Reset.
    /// </summary>
    internal static unsafe msclr.AutoAboutDialogRoot* Attach(msclr.AutoAboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The feature switch root follows the same GetTarget, FreeRoot, InitRoot, IsValid and Attach
    /// rules as the about dialog root.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch GetTarget(FeatureSwitchRoot* root)
    {
        return (SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(FeatureSwitchRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe FeatureSwitchRoot* InitRoot(FeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoFeatureSwitchRoot* root)
    {
        return GetTarget((FeatureSwitchRoot*)root) != null;
    }

    internal static unsafe msclr.AutoFeatureSwitchRoot* Attach(msclr.AutoFeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The registry config root has the same handle lifecycle as the roots above.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.Registry.IRegistryConfig GetTarget(RegistryConfigRoot* root)
    {
        return (SnagitCommonDotNet.Registry.IRegistryConfig)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(RegistryConfigRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe RegistryConfigRoot* InitRoot(RegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoRegistryConfigRoot* root)
    {
        return GetTarget((RegistryConfigRoot*)root) != null;
    }

    internal static unsafe msclr.AutoRegistryConfigRoot* Attach(msclr.AutoRegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The app utilities root has the same handle lifecycle as the roots above.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.Utilities.IDotNetAppUtils GetTarget(AppUtilsRoot* root)
    {
        return (SnagitCommonDotNet.Utilities.IDotNetAppUtils)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(AppUtilsRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe AppUtilsRoot* InitRoot(AppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoAppUtilsRoot* root)
    {
        return GetTarget((AppUtilsRoot*)root) != null;
    }

    internal static unsafe msclr.AutoAppUtilsRoot* Attach(msclr.AutoAppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The toaster root has the same handle lifecycle as the roots above.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.IToasterInterop GetTarget(ToasterRoot* root)
    {
        return (SnagitCommonDotNet.IToasterInterop)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(ToasterRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe ToasterRoot* InitRoot(ToasterRoot* root, SnagitCommonDotNet.IToasterInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoToasterRoot* root)
    {
        return GetTarget((ToasterRoot*)root) != null;
    }

    internal static unsafe msclr.AutoToasterRoot* Attach(msclr.AutoToasterRoot* root, SnagitCommonDotNet.IToasterInterop right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The share history root has the same handle lifecycle as the roots above.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe SnagitCommonDotNet.IShareHistoryInterop GetTarget(ShareHistoryRoot* root)
    {
        return (SnagitCommonDotNet.IShareHistoryInterop)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(ShareHistoryRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe ShareHistoryRoot* InitRoot(ShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoShareHistoryRoot* root)
    {
        return GetTarget((ShareHistoryRoot*)root) != null;
    }

    internal static unsafe msclr.AutoShareHistoryRoot* Attach(msclr.AutoShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// The accessory manager root is the one RootOf reaches from the most forwarding methods; its
    /// handle lifecycle matches the others.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe AccessoryManager.IAccessoryManagerInterop GetTarget(AccessoryManagerRoot* root)
    {
        return (AccessoryManager.IAccessoryManagerInterop)GCHandle.FromIntPtr(*(IntPtr*)root).Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(AccessoryManagerRoot* root)
    {
        GCHandle.FromIntPtr(*(IntPtr*)root).Free();
        *(IntPtr*)root = IntPtr.Zero;
    }

    internal static unsafe AccessoryManagerRoot* InitRoot(AccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop target)
    {
        *(IntPtr*)root = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return root;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsValid(msclr.AutoAccessoryManagerRoot* root)
    {
        return GetTarget((AccessoryManagerRoot*)root) != null;
    }

    internal static unsafe msclr.AutoAccessoryManagerRoot* Attach(msclr.AutoAccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop right)
    {
        Reset(root, right);
        return root;
    }

    /// <summary>
    /// Replaces the auto root's target and disposes the old one when it implements IDisposable. The
    /// GCHandle stays the same throughout, and only its Target changes.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoAboutDialogRoot* root, SnagitCommonDotNet.About.IAboutDialog newTarget)
    {
        SnagitCommonDotNet.About.IAboutDialog current = GetTarget((AboutDialogRoot*)root);
        // Setting the same object again would otherwise dispose an object that stays in use, so
        // identical references are left untouched.
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                // Dispose runs before the new target is stored. If Dispose throws, the old object
                // remains in the handle.
                disposable.Dispose();
            }
            // The new target may be null. The handle then stays allocated but empty, and IsValid
            // returns false.
            AssignRoot((AboutDialogRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the feature switch auto root.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoFeatureSwitchRoot* root, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch newTarget)
    {
        SnagitCommonDotNet.FeatureSwitch.IFeatureSwitch current = GetTarget((FeatureSwitchRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((FeatureSwitchRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the registry config auto root.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoRegistryConfigRoot* root, SnagitCommonDotNet.Registry.IRegistryConfig newTarget)
    {
        SnagitCommonDotNet.Registry.IRegistryConfig current = GetTarget((RegistryConfigRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((RegistryConfigRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the app utilities auto root.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoAppUtilsRoot* root, SnagitCommonDotNet.Utilities.IDotNetAppUtils newTarget)
    {
        SnagitCommonDotNet.Utilities.IDotNetAppUtils current = GetTarget((AppUtilsRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((AppUtilsRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the toaster auto root.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoToasterRoot* root, SnagitCommonDotNet.IToasterInterop newTarget)
    {
        SnagitCommonDotNet.IToasterInterop current = GetTarget((ToasterRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((ToasterRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the share history auto root.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoShareHistoryRoot* root, SnagitCommonDotNet.IShareHistoryInterop newTarget)
    {
        SnagitCommonDotNet.IShareHistoryInterop current = GetTarget((ShareHistoryRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((ShareHistoryRoot*)root, newTarget);
        }
    }

    /// <summary>
    /// Same replace-and-dispose sequence for the accessory manager auto root, which Assign and
    /// Attach both use.
    /// </summary>
    internal static unsafe void Reset(msclr.AutoAccessoryManagerRoot* root, AccessoryManager.IAccessoryManagerInterop newTarget)
    {
        AccessoryManager.IAccessoryManagerInterop current = GetTarget((AccessoryManagerRoot*)root);
        if (!ReferenceEquals(current, newTarget))
        {
            IDisposable disposable = current as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            AssignRoot((AccessoryManagerRoot*)root, newTarget);
        }
    }
}
