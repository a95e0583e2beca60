// Stand-in for the managed UI library (WPF, not rebuilt here) that the interop module forwards
// the native host's calls to: its interop and controller interfaces, the classes the module
// creates, the generated enums that both sides share, and the Direction enum of its common
// controls. Only the members that Module1 calls, reads or sets.
using System;
using System.Collections.Generic;

namespace GeneratedEnums.DocumentShareType { public enum DocumentShareType { } }
namespace GeneratedEnums.ColorPickerMode { public enum ColorPickerMode { } }
namespace GeneratedEnums.BoolItem { public enum BoolItem { } }
namespace GeneratedEnums.IntItem { public enum IntItem { } }
namespace GeneratedEnums.StringItem { public enum StringItem { } }
namespace GeneratedEnums.RegistryKeyPath { public enum RegistryKeyPath { } }
namespace GeneratedEnums.RegistryKeyRoot { public enum RegistryKeyRoot { } }

namespace WPFCommonControls
{
    public enum Direction { }
}

namespace AccessoryManager
{
    public interface IAccessoryManagerInterop
    {
        void SetCurrentShareType(GeneratedEnums.DocumentShareType.DocumentShareType documentShareType);
        void LoadAccessories(List<AccessoryVm> accessories);
        void LoadMyPlaces(List<AccessoryVm> myPlaces);
        void UpdateAccessoryMenu(string accessoryId, List<AccessoryMenuItem> menuItems);
        void SetOutputAsyncState(bool isAsync);
        void StartOutputProgress(bool isContinuous, bool canCancel);
        void ReportOutputProgress(int progress);
        void FinishOutputProgress();
        void ShowFinishPreset(bool show);
        void SetActiveAccessory(string id);
    }

    public interface IAccessoryManagerController { }

    public class AccessoryVm { }

    public class AccessoryMenuItem { }
}

namespace SnagitCommonDotNet
{
    public interface IShareHistoryInterop
    {
        void CreateShareHistoryWindow(IShareHistoryController controller, string appDataDir);
        void AddShareEvent(string documentName, string destinationName, string destinationLink, IntPtr documentHBitmap);
        void SaveShareHistory();
        void LoadShareHistory();
    }

    public interface IToasterInterop
    {
        void CreateToasterControls(IToasterController controller);
        void ShowToaster(string title, string body, IntPtr iconHandle, bool canBeClicked, string clipboardStr, bool isFromOutput);
    }

    public interface IShareHistoryController { }

    public interface IToasterController { }

    public class ScreencastInfoDialog { }
}

namespace SnagitCommonDotNet.Utilities
{
    public interface IDotNetAppUtils
    {
        void EnsureApplication();
        void SetUICulture(string languageCode);
        void LoadThemes(int themeNum);
        void InitializeColorPicker(GeneratedEnums.ColorPickerMode.ColorPickerMode defaultMode);
        void ReloadColorPickerMyColors();
    }

    public interface IAppUtilsController { }

    public interface IIPCNotifyController { }

    public interface IRedirect { }

    /// <summary>
    /// The message box shows nothing here; it keeps the two strings it is built with.
    /// </summary>
    public class VersatileCustomMessageBox
    {
        public VersatileCustomMessageBox(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
    }
}

namespace SnagitCommonDotNet.Registry
{
    public interface IRegistryConfig
    {
        bool GetValue(GeneratedEnums.BoolItem.BoolItem item);
        int GetValue(GeneratedEnums.IntItem.IntItem item);
        void SetValue(GeneratedEnums.BoolItem.BoolItem item, bool value);
        void SetValue(GeneratedEnums.IntItem.IntItem item, int value);
        void SetValue(GeneratedEnums.StringItem.StringItem item, string value);
        bool KeyExists(GeneratedEnums.RegistryKeyPath.RegistryKeyPath keyPath, GeneratedEnums.RegistryKeyRoot.RegistryKeyRoot keyRoot);
    }
}

namespace SnagitCommonDotNet.FeatureSwitch
{
    public interface IFeatureSwitch
    {
        void SetFsController(IFeatureSwitchController controller);
        void SetIdentityFsController(IIdentityController controller);
        void OnFeatureSwitchesUpdated();
    }

    public interface IFeatureSwitchController { }

    public interface IIdentityController { }
}

namespace SnagitCommonDotNet.About
{
    public interface IAboutDialog
    {
        void ShowAboutDialog(IntPtr parent);
    }

    public interface IAboutDialogController { }
}

namespace SnagitCommonDotNet.Trackerbird
{
    public interface ITrackerbirdController { }
}

namespace SnagitCommonDotNet.ProgramOutput
{
    public interface IProgramOutputManagerController { }
}

namespace TechSmith.DependencyInjection.Dependency
{
    /// <summary>
    /// Holds one registered instance for each type.
    /// </summary>
    public static class DependencyContainer
    {
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void RegisterInstance<T>(T instance)
        {
            lock (_instances)
                _instances[typeof(T)] = instance;
        }

        public static T Resolve<T>()
        {
            lock (_instances)
                return _instances.TryGetValue(typeof(T), out var instance) ? (T)instance : default(T);
        }
    }
}
