/*
 * Gives each native controller pointer a managed identity. The generic base stores the pointer
 * once, at construction. Each sealed subclass fixes T to one native controller struct and also
 * implements a managed controller interface. An instance can therefore be passed wherever that
 * interface is expected while still carrying the raw pointer for interop calls.
 */
namespace SnagitCommonInterop
{
	/// <summary>
	/// Keeps the native controller pointer that a managed controller wrapper is built with, so that
	/// the wrapper can be registered in the DependencyContainer or handed to a managed component.
	/// </summary>
	internal abstract unsafe class ParameterWrapper<T> where T : unmanaged
	{
		/// <summary>
		/// Protected, so only subclasses that bind T to a concrete controller struct can be
		/// created. The pointer is stored as given, with no null check.
		/// </summary>
		protected ParameterWrapper(T* controller)
		{
			Controller = controller;
		}

		/// <summary>
		/// Get-only and set in the constructor, so a wrapper keeps the same pointer for its whole
		/// life. This class holds no code that frees the pointer.
		/// </summary>
		internal T* Controller { get; }
	}

	/// <summary>
	/// Each wrapper below follows this pattern: a constructor passes the native pointer to the
	/// base, and the class body adds no members of its own.
	/// </summary>
	internal sealed unsafe class ManagedRedirectParameterWrapper : ParameterWrapper<GeneratedClasses.IRedirect>, SnagitCommonDotNet.Utilities.IRedirect
	{
		internal ManagedRedirectParameterWrapper(GeneratedClasses.IRedirect* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedAccessoryManagerControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IAccessoryManagerController>, global::AccessoryManager.IAccessoryManagerController
	{
		internal ManagedAccessoryManagerControllerParameterWrapper(GeneratedClasses.IAccessoryManagerController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedShareHistoryControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IShareHistoryController>, SnagitCommonDotNet.IShareHistoryController
	{
		internal ManagedShareHistoryControllerParameterWrapper(GeneratedClasses.IShareHistoryController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedToasterControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IToasterController>, SnagitCommonDotNet.IToasterController
	{
		internal ManagedToasterControllerParameterWrapper(GeneratedClasses.IToasterController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedAppUtilsControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IAppUtilsController>, SnagitCommonDotNet.Utilities.IAppUtilsController
	{
		internal ManagedAppUtilsControllerParameterWrapper(GeneratedClasses.IAppUtilsController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedIPCNotifyControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IIPCNotifyController>, SnagitCommonDotNet.Utilities.IIPCNotifyController
	{
		internal ManagedIPCNotifyControllerParameterWrapper(GeneratedClasses.IIPCNotifyController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedTrackerbirdControllerParameterWrapper : ParameterWrapper<GeneratedClasses.ITrackerbirdController>, SnagitCommonDotNet.Trackerbird.ITrackerbirdController
	{
		internal ManagedTrackerbirdControllerParameterWrapper(GeneratedClasses.ITrackerbirdController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedProgramOutputManagerControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IProgramOutputManagerController>, SnagitCommonDotNet.ProgramOutput.IProgramOutputManagerController
	{
		internal ManagedProgramOutputManagerControllerParameterWrapper(GeneratedClasses.IProgramOutputManagerController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedFeatureSwitchControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IFeatureSwitchController>, SnagitCommonDotNet.FeatureSwitch.IFeatureSwitchController
	{
		internal ManagedFeatureSwitchControllerParameterWrapper(GeneratedClasses.IFeatureSwitchController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedIdentityControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IIdentityController>, SnagitCommonDotNet.FeatureSwitch.IIdentityController
	{
		internal ManagedIdentityControllerParameterWrapper(GeneratedClasses.IIdentityController* controller) : base(controller) { }
	}

	internal sealed unsafe class ManagedAboutDialogControllerParameterWrapper : ParameterWrapper<GeneratedClasses.IAboutDialogController>, SnagitCommonDotNet.About.IAboutDialogController
	{
		internal ManagedAboutDialogControllerParameterWrapper(GeneratedClasses.IAboutDialogController* controller) : base(controller) { }
	}
}
