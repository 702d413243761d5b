/*
 * Attaches the runtime once per test class, takes the dialog service both as a raw pointer and as
 * a wrapped binding, and registers a Recorder on the binding for the events under test. Events are
 * then fired through the raw pointer with FireUIEvent, and the text the Recorder kept is compared
 * with what was expected. The tests expect FireUIEvent to return 1 when an invoker took the event,
 * 0 when the event has no registered invoker, and -1 for a code that has no event. Reference
 * counting and UIKind are tested on bindings built by MakeBinding from a space-separated list of
 * interface ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clarion.ASL;
using Xunit;
using static Applet;

// UI bindings and their events (ClarionASL) over the runtime stand-in, joined as the example host joins
// them; where the runtime makes a binding or fires an event, the test calls the stand-in's entry.
public class AslBindingTests
{
    /// <summary>
    /// Turns each call into one space-joined string, so an assertion can compare the whole sequence
    /// of deliveries. FireBinding records the binding's kind and then disposes the binding it was
    /// handed.
    /// </summary>
    class Recorder : EventInvokerCPPBase
    {
        public List<string> Got = new List<string>();
        public Recorder() : base(null) { }
        void Add(params object[] what) { Got.Add(string.Join(" ", what)); }
        public override void Fire(UIControlEvents ev) { Add("Fire", ev); }
        public override void FireLong(UIControlEvents ev, int v) { Add("FireLong", ev, v); }
        public override void FireLong2(UIControlEvents ev, int v1, int v2) { Add("FireLong2", ev, v1, v2); }
        public override void FireString(UIControlEvents ev, string s) { Add("FireString", ev, s); }
        public override void FireString2(UIControlEvents ev, string s1, string s2) { Add("FireString2", ev, s1, s2); }
        public override void FireLongString(UIControlEvents ev, int v, string s) { Add("FireLongString", ev, v, s); }
        public override void FireBinding(UIControlEvents ev, UINetBinding b) { Add("FireBinding", ev, b.UIKind()); b.Dispose(); }
    }

    /// <summary>
    /// A static constructor runs once before the first test, so every test shares one attachment
    /// and one initialised runtime.
    /// </summary>
    static AslBindingTests()
    {
        Commands.AttachToClarion();
        Win32ASL.Init();
    }

    /// <summary>
    /// Returns two views of the same service: the raw pointer that FireUIEvent needs, and the
    /// wrapped binding that Register and UnRegister take.
    /// </summary>
    static IntPtr Service(out UINetBinding service)
    {
        IntPtr raw = (IntPtr)Commands.GetCWDialogService();
        service = UINetBinding.MakeDialogService(raw);
        return raw;
    }

    [Fact]
    public void TheDialogServiceDeliversARegisteredEventUntilReleased()
    {
        UINetBinding service;
        IntPtr raw = Service(out service);
        Assert.Equal(UIBindingInterfaceKind.UI_NetDialogService, service.UIKind());
        using (Recorder r = new Recorder())
        {
            r.Register(service, UIControlEvents.EvCaptionChanged);
            // Fired while the Recorder is registered, the event is delivered once and the call
            // returns 1. The Recorder is unregistered before Got is checked.
            Assert.Equal(1, FireUIEvent(raw, UIControlEvents.EvCaptionChanged, UIEventTypes.EvTypeString, 0, 0, "Form", null, IntPtr.Zero));
            r.UnRegister(service, UIControlEvents.EvCaptionChanged);
            Assert.Equal(new[] { "FireString EvCaptionChanged Form" }, r.Got);
        }
        // This binding starts with a count of 0, so AddRef raises it to 1 and Release at 1
        // disposes it. That is why UIKind reads UI_Unknown afterwards.
        service.AddRef();
        service.Release();
        Assert.Equal(UIBindingInterfaceKind.UI_Unknown, service.UIKind());
    }

    [Fact]
    public void UIKindReportsTheFirstCompatibleIdInItsOrder()
    {
        string[] order = { UINetBinding.IID_AppMainWindow, UINetBinding.IID_TemplateRegistry, UINetBinding.IID_ApplicationOptions,
            UINetBinding.IID_EditModule, UINetBinding.IID_EditProcedure, UINetBinding.IID_ViewContentManager, UINetBinding.IID_DialogManager,
            UINetBinding.IID_NetDialogService, UINetBinding.IID_AutomationControlManager, UINetBinding.IID_NetBinding, "" };
        // Entry i is the kind expected for a binding made from order[i..]. For example, i = 7
        // builds the list starting at IID_NetDialogService and expects kind 3. The last binding,
        // made from the empty string alone, expects kind 0.
        int[] kinds = { 6, 7, 8, 9, 10, 5, 4, 3, 2, 1, 0 };
        for (int i = 0; i < order.Length; i++)
            using (UINetBinding b = UINetBinding.MakeDialogService(MakeBinding(string.Join(" ", order.Skip(i)))))
                Assert.Equal((UIBindingInterfaceKind)kinds[i], b.UIKind());
    }

    [Fact]
    public void ReleaseDoesNothingAt0DisposesAt1AndCountsDownFrom2()
    {
        // Worked trace: the new binding starts at 0, so the first Release changes nothing. Two
        // AddRefs make the count 2, the next Release leaves 1 and the kind is kept, and the final
        // Release at 1 disposes the binding.
        UINetBinding b = UINetBinding.MakeDialogService(MakeBinding(UINetBinding.IID_DialogManager));
        b.Release();
        Assert.Equal(UIBindingInterfaceKind.UI_DialogManager, b.UIKind());
        b.AddRef();
        b.AddRef();
        b.Release();
        Assert.Equal(UIBindingInterfaceKind.UI_DialogManager, b.UIKind());
        b.Release();
        Assert.Equal(UIBindingInterfaceKind.UI_Unknown, b.UIKind());
    }

    [Fact]
    public void UnRegisterStopsDeliveryOfThatEventOnly()
    {
        UINetBinding service;
        IntPtr raw = Service(out service);
        using (Recorder r = new Recorder())
        {
            // Codes 16 to 19 have no event: registering for one is skipped.
            foreach (UIControlEvents ev in new[] { UIControlEvents.EvConnect, UIControlEvents.EvDisconnect, (UIControlEvents)16 })
                r.Register(service, ev);
            // After this call only EvDisconnect still has an invoker. Firing EvConnect returns 0,
            // EvDisconnect returns 1, and the unregistrable code 16 returns -1.
            r.UnRegister(service, UIControlEvents.EvConnect);
            Assert.Equal(0, FireUIEvent(raw, UIControlEvents.EvConnect, UIEventTypes.EvTypeVoid, 0, 0, null, null, IntPtr.Zero));
            Assert.Equal(1, FireUIEvent(raw, UIControlEvents.EvDisconnect, UIEventTypes.EvTypeVoid, 0, 0, null, null, IntPtr.Zero));
            Assert.Equal(-1, FireUIEvent(raw, (UIControlEvents)16, UIEventTypes.EvTypeVoid, 0, 0, null, null, IntPtr.Zero));
            r.UnRegister(service, UIControlEvents.EvDisconnect);
            // Only the one delivered event was recorded; the two refused fires left nothing in
            // Got.
            Assert.Equal(new[] { "Fire EvDisconnect" }, r.Got);
        }
        service.Dispose();
    }

    [Theory]
    [InlineData(UIEventTypes.EvTypeVoid, "Fire EvShowHelp")]
    [InlineData(UIEventTypes.EvTypeLong, "FireLong EvShowHelp 7")]
    [InlineData(UIEventTypes.EvTypeLong2, "FireLong2 EvShowHelp 7 -8")]
    [InlineData(UIEventTypes.EvTypeString, "FireString EvShowHelp a")]
    [InlineData(UIEventTypes.EvTypeString2, "FireString2 EvShowHelp a b")]
    [InlineData(UIEventTypes.EvTypeLongString, "FireLongString EvShowHelp 7 a")]
    [InlineData(UIEventTypes.EvTypeBinding, "FireBinding EvShowHelp UI_EditModuleControl")]
    [InlineData(UIEventTypes.EvTypeError, null)]
    public void EachPayloadShapeReachesItsFireMethodAndAnUnknownOneThrows(UIEventTypes type, string expected)
    {
        UINetBinding service;
        IntPtr raw = Service(out service);
        using (Recorder r = new Recorder())
        {
            r.Register(service, UIControlEvents.EvShowHelp);
            // The binding lists IID_EditModule first, and the Recorder reports it as
            // UI_EditModuleControl.
            IntPtr binding = type == UIEventTypes.EvTypeBinding ? MakeBinding(UINetBinding.IID_EditModule + " " + UINetBinding.IID_NetBinding) : IntPtr.Zero;
            try
            {
                // Record.Exception catches anything thrown. For EvTypeError the test expects the
                // message "Unknown event code" and an empty Got; for every other shape it expects
                // no exception and exactly one recorded line.
                Exception e = Record.Exception(() => FireUIEvent(raw, UIControlEvents.EvShowHelp, type, 7, -8, "a", "b", binding));
                Assert.Equal(expected == null ? "Unknown event code" : null, e?.Message);
                Assert.Equal(expected == null ? new string[0] : new[] { expected }, r.Got);
            }
            finally { r.UnRegister(service, UIControlEvents.EvShowHelp); }
        }
        service.Dispose();
    }
}
