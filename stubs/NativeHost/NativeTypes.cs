// Stand-in for the native host application's side of the interop module (native C++ classes,
// not rebuilt here): the structs that Module1 uses only through pointers, declared empty. Their
// layout is the one that Module1's offsets read, in native memory that the host allocates.
// Compiled into the interop module's assembly.

internal struct AboutDialogRoot { }
internal struct AccessoryManagerRoot { }
internal struct AppUtilsRoot { }
internal struct FeatureSwitchRoot { }
internal struct RegistryConfigRoot { }
internal struct ShareHistoryRoot { }
internal struct ToasterRoot { }
internal struct ScreencastInfoDialogRoot { }
internal struct AccessoryVmArray { }
internal struct AccessoryMenuItemArray { }
internal struct CSize { }
internal struct CRect { }
internal struct CArray { }
internal struct DirectionArray { }
internal struct MessageBoxRoot { }
internal struct DelegateProxyRoot { }
internal struct _variant_t { }
internal struct tagVARIANT { }
internal struct IVersatileCustomMessageBox { }
internal struct VersatileCustomMessageBoxData { }

internal unsafe struct CVersatileCustomMessageBox
{
    /// <summary>
    /// The managed proxy through which managed events reach the native message box.
    /// </summary>
    internal sealed class delegate_proxy_type
    {
        internal readonly CVersatileCustomMessageBox* Target;

        internal delegate_proxy_type(CVersatileCustomMessageBox* target)
        {
            Target = target;
        }
    }
}

namespace GeneratedClasses
{
    internal struct CAboutDialog { }
    internal struct CAccessoryManagerInterop { }
    internal struct CAccessoryMenuItem { }
    internal struct CAccessoryVm { }
    internal struct CDotNetAppUtils { }
    internal struct CEffectColorReplacement { }
    internal struct CEffectSettingsEdge { }
    internal struct CEffectSettingsFilter { }
    internal struct CEffectSettingsRotation { }
    internal struct CEffectSettingsScale { }
    internal struct CEffectSettingsShadow { }
    internal struct CEffectSettingsTrim { }
    internal struct CEffectSettingsWatermark { }
    internal struct CFeatureSwitch { }
    internal struct CRegistryConfig { }
    internal struct CShareHistoryInterop { }
    internal struct CToasterInterop { }
    internal struct IAboutDialog { }
    internal struct IAboutDialogController { }
    internal struct IAccessoryManagerController { }
    internal struct IAccessoryManagerInterop { }
    internal struct IAppUtilsController { }
    internal struct IDotNetAppUtils { }
    internal struct IFeatureSwitch { }
    internal struct IFeatureSwitchController { }
    internal struct IIPCNotifyController { }
    internal struct IIdentityController { }
    internal struct IProgramOutputManagerController { }
    internal struct IRedirect { }
    internal struct IRegistryConfig { }
    internal struct IShareHistoryController { }
    internal struct IShareHistoryInterop { }
    internal struct IToasterController { }
    internal struct IToasterInterop { }
    internal struct ITrackerbirdController { }
}

namespace GeneratedEnums.Direction
{
    internal struct Direction { }
}

namespace ATL
{
    internal struct CSimpleStringW { }
    internal struct CStringW { }
}

namespace std
{
    internal struct ValueHolder { }
    internal struct ValueHolderBase { }
    internal struct List { }
    internal struct ListBase { }
    internal struct ListNode { }
}

namespace msclr
{
    internal struct AutoAboutDialogRoot { }
    internal struct AutoAccessoryManagerRoot { }
    internal struct AutoAppUtilsRoot { }
    internal struct AutoFeatureSwitchRoot { }
    internal struct AutoRegistryConfigRoot { }
    internal struct AutoShareHistoryRoot { }
    internal struct AutoToasterRoot { }
    internal struct AutoMessageBoxRoot { }
}

namespace msclr.delegate_map.@internal
{
    internal struct DelegateProxyFactory { }
}

namespace msclr.interop.details
{
    internal struct CharBuffer { }
}
