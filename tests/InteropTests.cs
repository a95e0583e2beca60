/*
 * Acts as the native host for Module1's entry points: it builds host objects in unmanaged memory
 * at fixed byte offsets and calls the functions the host would call. Effect settings go to native
 * structures and back. Colour-replacement and watermark structures are filled field by field and
 * then read. Managed components are rooted in native owners, receive forwarded calls, and are
 * disposed when they are replaced or reset. Controller pointers are registered and then resolved
 * through DependencyContainer. Helpers for strings, error codes, variants, sizes, rectangles and
 * character buffers are checked at their edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SnagitCommonDotNet;
using SnagitCommonDotNet.EffectVms;
using SnagitCommonDotNet.Utilities;
using SnagitCommonInterop;
using TechSmith.DependencyInjection.Dependency;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Takes the native host's part. The module's layout is 32-bit; what keeps a pointer in an int
    /// field (edges with directions or a shadow, the accessory arrays, ElementAt and GetAt within
    /// range) can't run in this 64-bit process and is not run here.
    /// </summary>
    public unsafe class InteropTests
    {
        /// <summary>
        /// Records each ShowToaster call as one pipe-joined line and notes disposal. Tests can then
        /// tell which of two components received a call, and when the root released one.
        /// </summary>
        private sealed class Toaster : IToasterInterop, IDisposable
        {
            public readonly List<string> Shown = new List<string>();
            public IToasterController Controller;
            public bool Disposed;
            public void CreateToasterControls(IToasterController controller) => Controller = controller;
            public void ShowToaster(string title, string body, IntPtr iconHandle, bool canBeClicked, string clipboardStr, bool isFromOutput) =>
                Shown.Add($"{title}|{body}|{iconHandle}|{canBeClicked}|{clipboardStr}|{isFromOutput}");
            public void Dispose() => Disposed = true;
        }

        /// <summary>
        /// Logs every call in order, with window creation logged as its data folder, so one list
        /// shows the sequence the host drove.
        /// </summary>
        private sealed class ShareHistory : IShareHistoryInterop
        {
            public readonly List<string> Calls = new List<string>();
            public IShareHistoryController Controller;
            public void CreateShareHistoryWindow(IShareHistoryController controller, string appDataDir) { Controller = controller; Calls.Add(appDataDir); }
            public void AddShareEvent(string documentName, string destinationName, string destinationLink, IntPtr documentHBitmap) =>
                Calls.Add($"{documentName}|{destinationName}|{destinationLink}|{documentHBitmap}");
            public void SaveShareHistory() => Calls.Add("save");
            public void LoadShareHistory() => Calls.Add("load");
        }

        /// <summary>Native memory, zeroed; a stand-in CStringW is a pointer to its UTF-16 text.</summary>
        private static byte* Native(int size)
        {
            // Every byte is cleared, so fields a test leaves unwritten read as 0, false or a null
            // pointer. The watermark test relies on this for Overlay and UseTransparentColor.
            var memory = (byte*)Marshal.AllocHGlobal(size);
            for (var i = 0; i < size; i++)
                memory[i] = 0;
            return memory;
        }

        /// <summary>
        /// StringToHGlobalUni returns a null-terminated UTF-16 copy, which is cast to the string
        /// type the host functions take.
        /// </summary>
        private static ATL.CStringW* Text(string text) => (ATL.CStringW*)Marshal.StringToHGlobalUni(text);

        [Fact]
        public void EffectSettingsRoundTripThroughNativeMemory()
        {
            // Each settings type goes through ToNative and straight back through ToManaged; equal
            // values show the two conversions agree field by field.
            var filter = Module1.ToManaged(Module1.ToNative(new EffectSettingsFilter { CurrentFilterType = (FilterType)3, Intensity = 70 }));
            Assert.Equal(((FilterType)3, 70), (filter.CurrentFilterType, filter.Intensity));

            var rotation = Module1.ToManaged(Module1.ToNative(new EffectSettingsRotation { Angle = 270, ResizeImage = true }));
            Assert.Equal((270, true), (rotation.Angle, rotation.ResizeImage));

            var scale = Module1.ToManaged(Module1.ToNative(new EffectSettingsScale
            {
                EffectScaleType = (ScaleType)1, KeepAspectRatio = true, TargetWidth = 800, TargetHeight = 600, ScalePercentageWidth = 50, ScalePercentageHeight = 75
            }));
            Assert.Equal(((ScaleType)1, true, 800, 600, 50, 75),
                (scale.EffectScaleType, scale.KeepAspectRatio, scale.TargetWidth, scale.TargetHeight, scale.ScalePercentageWidth, scale.ScalePercentageHeight));

            var trim = Module1.ToManaged(Module1.ToNative(new EffectSettingsTrim { AutoTrim = true, Left = 1, Top = 2, Right = 3, Bottom = 4 }));
            Assert.Equal((true, 1, 2, 3, 4), (trim.AutoTrim, trim.Left, trim.Top, trim.Right, trim.Bottom));

            var nativeShadow = Module1.ToNative(new EffectSettingsShadow { Size = 12, Color = Color.FromArgb(10, 20, 30), Direction = (WPFCommonControls.Direction)2 });
            // The int at byte 4 must be the shadow effect type, so the native structure records
            // its own kind.
            Assert.Equal((int)EffectType.Shadow, *(int*)((byte*)nativeShadow + 4));
            // Color.FromArgb(10, 20, 30) is stored with red in the low byte and no alpha: 0x0A +
            // (0x14 << 8) + (0x1E << 16) = 0x1E140A.
            Assert.Equal(0x1E140A, *(int*)((byte*)nativeShadow + 12));
            var shadow = Module1.ToManaged(nativeShadow);
            Assert.Equal((12, Color.FromArgb(10, 20, 30).ToArgb(), (WPFCommonControls.Direction)2), (shadow.Size, shadow.Color.ToArgb(), shadow.Direction));

            // Null converts to null in both directions instead of throwing.
            Assert.True(Module1.ToNative((EffectSettingsFilter)null) == null);
            Assert.Null(Module1.ToManaged((GeneratedClasses.CEffectSettingsTrim*)null));
        }

        [Fact]
        public void ColourReplacementAndWatermarkAreReadFromHostMemory()
        {
            // The host layout as written here: old colour at byte 8, new colour at 12, mode at 16,
            // and accuracy as a double at 24.
            var replacement = Native(32);
            *(int*)(replacement + 8) = 0x0000FF;
            *(int*)(replacement + 12) = 0xFF0000;
            *(int*)(replacement + 16) = 1;
            *(double*)(replacement + 24) = 0.25;
            var managed = Module1.ToManaged((GeneratedClasses.CEffectColorReplacement*)replacement);
            // 0x0000FF reads back as red and 0xFF0000 as blue, which confirms that the low byte of
            // a native colour is red.
            Assert.Equal((Color.Red.ToArgb(), Color.Blue.ToArgb(), (ColorReplacementMode)1, 0.25),
                (managed.OldColor.ToArgb(), managed.NewColor.ToArgb(), managed.ColorReplacementMode, managed.ColorAccuracy));

            // UTF-16 path text sits inline from byte 8: 'w' at 8, 'm' at 10, and the cleared zero
            // at 12 ends it. Offsets, scale, emboss flag, direction and depth follow; the overlay
            // and transparent-colour flags are left zero.
            var watermark = Native(64);
            ((char*)(watermark + 8))[0] = 'w';
            ((char*)(watermark + 8))[1] = 'm';
            *(double*)(watermark + 16) = 1.5;
            *(double*)(watermark + 24) = -2.5;
            *(double*)(watermark + 32) = 0.5;
            watermark[40] = 1;
            *(int*)(watermark + 44) = 3;
            *(double*)(watermark + 48) = 4.0;
            // Only this byte of the flags after the depth is set; it reads back as SmoothScale.
            watermark[57] = 1;
            *(int*)(watermark + 60) = 0x00FF00;
            var mark = Module1.ToManaged((GeneratedClasses.CEffectSettingsWatermark*)watermark);
            Assert.Equal(("wm", 1.5, -2.5, 0.5, true, (WPFCommonControls.Direction)3, 4.0), (mark.FilePath, mark.HorizontalOffset, mark.VerticalOffset, mark.ImageScale, mark.Emboss, mark.EmbossDirection, mark.EmbossDepth));
            // 0x00FF00 has only its middle byte set, so it reads as pure green whichever end holds
            // red.
            Assert.Equal((false, true, false, Color.FromArgb(0, 255, 0).ToArgb()), (mark.Overlay, mark.SmoothScale, mark.UseTransparentColor, mark.TransparentColor.ToArgb()));
        }

        [Fact]
        public void RootedComponentsReceiveTheHostsCalls()
        {
            // The managed root lives 4 bytes into the host's toaster object, and InitRoot attaches
            // the first component there.
            var owner = (GeneratedClasses.CToasterInterop*)Module1.CreateToasterInterop();
            var root = (ToasterRoot*)((byte*)owner + 4);
            var first = new Toaster();
            Module1.InitRoot(root, first);

            // The pointer 0x5150 is never dereferenced. It only has to come back unchanged inside
            // the controller wrapper.
            Module1.CreateToasterControls(owner, (GeneratedClasses.IToasterController*)0x5150);
            // Host text, an icon handle of 7 and two flags are sent; the recorded line shows how
            // each one arrives on the managed side.
            Module1.ShowToaster(owner, Text("Saved"), Text("Capture saved"), (void*)7, true, Text("clip"), false);
            Assert.Equal("Saved|Capture saved|7|True|clip|False", Assert.Single(first.Shown));
            Assert.Equal((IntPtr)0x5150, (IntPtr)Assert.IsType<ManagedToasterControllerParameterWrapper>(first.Controller).Controller);

            var second = new Toaster();
            // Assigning a new component disposes the old one. Assigning the same component again,
            // below, keeps it alive.
            Module1.Assign((msclr.AutoToasterRoot*)root, second);
            Assert.True(first.Disposed);
            // A null icon handle arrives as 0, and empty host text arrives as an empty string.
            Module1.ShowToaster(owner, Text("Again"), Text(""), null, false, Text(""), true);
            Assert.Equal("Again||0|False||True", Assert.Single(second.Shown));
            Assert.True(Module1.IsValid((msclr.AutoToasterRoot*)root));
            Module1.Assign((msclr.AutoToasterRoot*)root, second);
            Assert.False(second.Disposed);

            // Reset with null disposes the held component and makes the root invalid. FreeRoot
            // then zeroes the handle slot, and forwarding a call afterwards throws
            // InvalidOperationException instead of reaching a component.
            Module1.Reset((msclr.AutoToasterRoot*)root, null);
            Assert.True(second.Disposed);
            Assert.False(Module1.IsValid((msclr.AutoToasterRoot*)root));
            Module1.FreeRoot(root);
            Assert.Equal(IntPtr.Zero, *(IntPtr*)root);
            Assert.Throws<InvalidOperationException>(() => Module1.ShowToaster(owner, Text("x"), Text("x"), null, false, Text("x"), false));

            // Share history uses the same layout, with its root also 4 bytes in. Its calls arrive
            // in host order, and the data folder arrives as a string.
            var historyOwner = (GeneratedClasses.CShareHistoryInterop*)Module1.CreateShareHistoryInterop();
            var history = new ShareHistory();
            Module1.InitRoot((ShareHistoryRoot*)((byte*)historyOwner + 4), history);
            Module1.CreateShareHistoryWindow(historyOwner, (GeneratedClasses.IShareHistoryController*)0x77, Text("/data"));
            Module1.AddShareEvent(historyOwner, Text("doc"), Text("Team"), Text("https://share.example/1"), (void*)9);
            Module1.SaveShareHistory(historyOwner);
            Assert.Equal(new[] { "/data", "doc|Team|https://share.example/1|9", "save" }, history.Calls);
            Assert.Equal((IntPtr)0x77, (IntPtr)Assert.IsType<ManagedShareHistoryControllerParameterWrapper>(history.Controller).Controller);
            Module1.FreeRoot((ShareHistoryRoot*)((byte*)historyOwner + 4));
        }

        /// <summary>
        /// Resolves the managed interface from the container and checks that it is a
        /// ParameterWrapper over the native interface, holding exactly the registered pointer.
        /// </summary>
        private static void AssertRegistered<TManaged, TNative>(int pointer) where TNative : unmanaged
        {
            var wrapper = Assert.IsAssignableFrom<ParameterWrapper<TNative>>(DependencyContainer.Resolve<TManaged>());
            Assert.Equal((IntPtr)pointer, (IntPtr)wrapper.Controller);
        }

        [Fact]
        public void ControllersAreRegisteredUnderTheirInterfaces()
        {
            // Each controller gets its own pointer value, and none is dereferenced. Any resolution
            // that returns another registration's value therefore fails its check.
            Module1.RegisterAccessoryManagerController((GeneratedClasses.IAccessoryManagerController*)0x101);
            Module1.RegisterShareHistoryController((GeneratedClasses.IShareHistoryController*)0x102);
            Module1.RegisterToasterController((GeneratedClasses.IToasterController*)0x103);
            Module1.RegisterAppUtilsController((GeneratedClasses.IAppUtilsController*)0x104);
            Module1.RegisterIPCNotifyController((GeneratedClasses.IIPCNotifyController*)0x105);
            Module1.RegisterRedirect((GeneratedClasses.IRedirect*)0x106);
            Module1.RegisterTrackerbirdController((GeneratedClasses.ITrackerbirdController*)0x107);
            Module1.RegisterProgramOutputManagerController((GeneratedClasses.IProgramOutputManagerController*)0x108);
            Module1.RegisterFeatureSwitchController((GeneratedClasses.IFeatureSwitchController*)0x109);
            Module1.RegisterIdentityController((GeneratedClasses.IIdentityController*)0x10A);
            Module1.RegisterAboutDialogController((GeneratedClasses.IAboutDialogController*)0x10B);

            AssertRegistered<AccessoryManager.IAccessoryManagerController, GeneratedClasses.IAccessoryManagerController>(0x101);
            AssertRegistered<IShareHistoryController, GeneratedClasses.IShareHistoryController>(0x102);
            AssertRegistered<IToasterController, GeneratedClasses.IToasterController>(0x103);
            AssertRegistered<IAppUtilsController, GeneratedClasses.IAppUtilsController>(0x104);
            AssertRegistered<IIPCNotifyController, GeneratedClasses.IIPCNotifyController>(0x105);
            AssertRegistered<IRedirect, GeneratedClasses.IRedirect>(0x106);
            AssertRegistered<SnagitCommonDotNet.Trackerbird.ITrackerbirdController, GeneratedClasses.ITrackerbirdController>(0x107);
            AssertRegistered<SnagitCommonDotNet.ProgramOutput.IProgramOutputManagerController, GeneratedClasses.IProgramOutputManagerController>(0x108);
            AssertRegistered<SnagitCommonDotNet.FeatureSwitch.IFeatureSwitchController, GeneratedClasses.IFeatureSwitchController>(0x109);
            AssertRegistered<SnagitCommonDotNet.FeatureSwitch.IIdentityController, GeneratedClasses.IIdentityController>(0x10A);
            AssertRegistered<SnagitCommonDotNet.About.IAboutDialogController, GeneratedClasses.IAboutDialogController>(0x10B);
        }

        [Fact]
        public void MessageBoxIsInitializedAndAsksItsButtonList()
        {
            // The host's construction is done by hand here, root first and then the button list,
            // before InitializeMessageBox reads either one.
            var box = (CVersatileCustomMessageBox*)Module1.CreateVersatileCustomMessageBox();
            // The host's constructor: the managed box's root at 12, the list of button ids at 16.
            Module1.ConstructMessageBoxRoot((msclr.AutoMessageBoxRoot*)((byte*)box + 12), null);
            Module1.ConstructList((std.List*)((byte*)box + 16));
            // The data holds two CStringW four bytes apart, each a pointer to its text here.
            var data = Native(40);
            ((char*)data)[0] = '?';
            Marshal.Copy("Save changes?".ToCharArray(), 0, (IntPtr)(data + 4), 13);

            Module1.InitializeMessageBox(box, (VersatileCustomMessageBoxData*)data);
            var messageBox = Module1.GetMessageBox((msclr.AutoMessageBoxRoot*)((byte*)box + 12));
            Assert.Equal(("?", "Save changes?"), (messageBox.Title, messageBox.Message));

            var allowed = false;
            // With the button list empty, every button id is allowed.
            Module1.QueryButton(box, 7, ref allowed);
            Assert.True(allowed);
            // Builds a one-node list: a null next pointer, followed by the id 2. Once this node is
            // the head, only listed ids are allowed, so 7 is refused and 2 is accepted.
            var node = (byte*)Marshal.AllocHGlobal(IntPtr.Size + sizeof(uint));
            *(void**)node = null;
            *(uint*)(node + IntPtr.Size) = 2;
            Module1.SetListHead((std.ListBase*)((byte*)box + 16), (std.ListNode*)node);
            Module1.QueryButton(box, 7, ref allowed);
            Assert.False(allowed);
            Module1.QueryButton(box, 2, ref allowed);
            Assert.True(allowed);

            // Destroying the list leaves it empty before the message-box root is freed.
            Module1.DestructList((std.List*)((byte*)box + 16));
            Assert.True(Module1.IsListEmpty((std.ListBase*)((byte*)box + 16)));
            Module1.FreeRoot((MessageBoxRoot*)((byte*)box + 12));
        }

        [Fact]
        public void NativeHelpers()
        {
            var text = Text("abcdef");
            // The length counts UTF-16 chars, so 3 of "abcdef" gives "abc". A uint length one past
            // int.MaxValue cannot fit an int count and is rejected.
            Assert.Equal("abc", Module1.MarshalString((char*)text, 3));
            Assert.Equal("", Module1.MarshalString((char*)text, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => Module1.MarshalString((char*)text, (uint)int.MaxValue + 1));
            // With no length given, reading stops at the terminating zero.
            Assert.Equal("abcdef", Module1.MarshalString(text));

            // A negative HRESULT becomes a COMException that carries the same code. A positive
            // value such as 1 returns without throwing.
            Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.CheckError(unchecked((int)0x80070057))).ErrorCode);
            Module1.CheckError(1);

            // The type tag is the ushort at offset 0 and the value starts at offset 8; the copy
            // must carry both.
            var source = Native(16);
            *(ushort*)source = 3;
            *(int*)(source + 8) = 42;
            var variant = Native(16);
            Module1.ConstructVariant((_variant_t*)variant, (_variant_t*)source);
            Assert.Equal((3, 42), (*(ushort*)variant, *(int*)(variant + 8)));

            var size = Native(8);
            // 10.9 by 5.2 comes out as 10 by 5, because the fractions are truncated, not rounded.
            Module1.ToNative((CSize*)size, new System.Windows.Size(10.9, 5.2));
            Assert.Equal((10, 5), (*(int*)size, *(int*)(size + 4)));
            var rect = (CRect*)Native(16);
            // The arguments are left, top, right, bottom: width 30 - 10 = 20, height 60 - 20 = 40.
            // The next rectangle gives 10 - 30 = -20, so width is not normalised.
            Module1.ConstructRect(rect, 10, 20, 30, 60);
            Assert.Equal((20, 40), (Module1.GetWidth(rect), Module1.GetHeight(rect)));
            Module1.ConstructRect(rect, 30, 0, 10, 0);
            Assert.Equal(-20, Module1.GetWidth(rect));

            var buffer = (msclr.interop.details.CharBuffer*)Native(IntPtr.Size);
            // Init allocates room for 16 chars. Release hands that pointer back and empties the
            // buffer, so Get afterwards returns null.
            Module1.Init(buffer, 16);
            var chars = Module1.Get(buffer);
            Assert.True(chars != null);
            Assert.True(Module1.Release(buffer) == chars);
            Assert.True(Module1.Get(buffer) == null);
            Module1.Destroy(buffer);

            // An index out of range raises MFC's invalid-argument exception; without MFC's DLL
            // here, that is DllNotFoundException.
            Assert.Throws<DllNotFoundException>(() => Module1.ElementAt((DirectionArray*)Native(20), -1));
        }
    }
}
