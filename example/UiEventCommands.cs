// The UI event job of ClarionASL: the IDE's invoker (a subclass of EventInvokerCPPBase) registered with
// the runtime's dialog service. Where the runtime fires an event (or makes the binding an event
// carries), the example calls the runtime stand-in's entry (stubs/native/asl.cpp) itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clarion.ASL;
using static Applet;

/// <summary>
/// Reads the event lines of args[0], registers one invoker for every event in them, and fires each
/// line in turn. It then unregisters the invoker and fires the first line again to show the result.
/// </summary>
static class UiEventCommands
{
    // Prints what arrives, with the payload.
    class PrintingInvoker : EventInvokerCPPBase
    {
        public PrintingInvoker() : base(null) { }
        static void Print(string method, UIControlEvents ev, params object[] payload)
        {
            // The event comes first, followed by the payload values in the order they were passed.
            Console.WriteLine("  " + method + "(" + string.Join(", ", new object[] { ev }.Concat(payload)) + ")");
        }
        public override void Fire(UIControlEvents ev) { Print("Fire", ev); }
        public override void FireLong(UIControlEvents ev, int v) { Print("FireLong", ev, v); }
        public override void FireLong2(UIControlEvents ev, int v1, int v2) { Print("FireLong2", ev, v1, v2); }
        public override void FireString(UIControlEvents ev, string s) { Print("FireString", ev, '"' + s + '"'); }
        public override void FireString2(UIControlEvents ev, string s1, string s2) { Print("FireString2", ev, '"' + s1 + '"', '"' + s2 + '"'); }
        public override void FireLongString(UIControlEvents ev, int v, string s) { Print("FireLongString", ev, v, '"' + s + '"'); }
        public override void FireBinding(UIControlEvents ev, UINetBinding b)
        {
            Print("FireBinding", ev, "binding " + b.UIKind());
            // The binding delivered with the event is disposed once its kind has been printed.
            b.Dispose();
        }
    }

    // A line of the events file: EVENT|SHAPE|payload fields (numbers, then texts; a binding's
    // text names its interfaces, e.g. "DialogManager NetBinding" for IID_DialogManager ...).
    static int Fire(IntPtr service, string[] f)
    {
        // The shape field gets an "EvType" prefix, so "String" selects EvTypeString.
        UIEventTypes type = (UIEventTypes)Enum.Parse(typeof(UIEventTypes), "EvType" + f[1]);
        int n;
        // Fields that parse as integers become numbers and the rest become texts, even a text that
        // happens to look like a number. Each list is padded with two defaults so that index 0 and
        // 1 always exist. For example, "EvX|Long2|3|-4" gives v = {3, -4, 0, 0} and s = {null,
        // null}.
        int[] v = f.Skip(2).Where(x => int.TryParse(x, out n)).Select(int.Parse).Concat(new[] { 0, 0 }).ToArray();
        string[] s = f.Skip(2).Where(x => !int.TryParse(x, out n)).Concat(new string[] { null, null }).ToArray();
        IntPtr binding = IntPtr.Zero;
        if (type == UIEventTypes.EvTypeBinding)
            binding = MakeBinding(string.Join(" ", s[0].Split(' ').Select(i => typeof(UINetBinding).GetField("IID_" + i).GetValue(null))));
        return FireUIEvent(service, Event(f), type, v[0], v[1], s[0], s[1], binding);
    }

    static UIControlEvents Event(string[] f)
    {
        return (UIControlEvents)Enum.Parse(typeof(UIControlEvents), f[0]);
    }

    public static int UiEvents(string[] args)
    {
        Commands.AttachToClarion();
        Win32ASL.Init();
        IntPtr raw = (IntPtr)Commands.GetCWDialogService();
        UINetBinding service = UINetBinding.MakeDialogService(raw);
        // The extra reference taken here is given back by Release at the end of the command.
        service.AddRef();
        Console.WriteLine("dialog service: " + service.UIKind());
        List<string[]> lines = File.ReadAllLines(args[0]).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('|')).ToList();
        // Indexed by r + 1: a return of -1 means no such event and 0 means no invoker registered.
        // A positive return means the event was delivered.
        string[] result = { "no such event", "no invoker registered" };
        using (PrintingInvoker invoker = new PrintingInvoker())
        {
            // Every event is registered before anything fires, so the order of the lines does not
            // affect delivery.
            foreach (string[] f in lines)
                invoker.Register(service, Event(f));
            foreach (string[] f in lines)
            {
                Console.WriteLine("fire " + string.Join("|", f));
                int r = Fire(raw, f);
                if (r < 1)
                    Console.WriteLine("  (" + result[r + 1] + ")");
            }
            foreach (string[] f in lines)
                invoker.UnRegister(service, Event(f));
            Console.WriteLine("after UnRegister, fire " + lines[0][0] + ": " + result[Fire(raw, lines[0]) + 1]);
        }
        service.Release();
        // Printed after Release, to show the state UIKind reports once the service reference has
        // been given back.
        Console.WriteLine("after Release: " + service.UIKind());
        return 0;
    }
}
