// The template generator's symbol table (ClarionGEN). The example plays the generator
// (stubs/native/appgen.cpp): it makes a symbol table, hands it to AppgenSymbols, and reads back
// what the table holds; and it opens a service dialog that ServiceDialog releases.
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Clarion.ASL;
using Clarion.GEN;
using static Applet;

static class GenCommands
{
    // symbols NAME=VALUE | NAME[N]=VALUE | =VALUE | [N]=VALUE ...: without a name the value goes
    // to the current symbol; a whole number goes in as a number, any other value as text.
    public static int Symbols(string[] args)
    {
        Win32ASL.Init();
        IntPtr table = NewSymbolTable();
        using (AppgenSymbols symbols = new AppgenSymbols(table))
        {
            foreach (string arg in args)
            {
                Match m = Regex.Match(arg, @"^([^=\[]*)(?:\[(\d+)\])?=(.*)$");
                if (!m.Success)
                {
                    Console.WriteLine(arg + ": not NAME=VALUE or NAME[N]=VALUE");
                    return 2;
                }
                string name = m.Groups[1].Value;
                int number;
                object value = int.TryParse(m.Groups[3].Value, out number) ? (object)number : m.Groups[3].Value;
                bool added;
                if (m.Groups[2].Success)
                {
                    uint index = uint.Parse(m.Groups[2].Value);
                    added = name == "" ? symbols.Add(value, index) : symbols.Add(name, value, index);
                }
                else
                    added = name == "" ? symbols.Add(value) : symbols.Add(name, value);
                Console.WriteLine(arg + ": " + (added ? "added to " : "refused by ") + symbols.CurrentSymbol);
            }
            Console.WriteLine("symbols: " + string.Join(", ", symbols));
        }
        Console.Write("the generator's table:\n" + Marshal.PtrToStringAnsi(SymbolTableText(table)));
        using (new ServiceDialog(NewServiceDlg()))
            Console.WriteLine("service dialogs open: " + OpenServiceDlgs());
        Console.WriteLine("service dialogs open after Dispose: " + OpenServiceDlgs());
        return 0;
    }
}
