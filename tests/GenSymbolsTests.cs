/*
 * Builds native symbol tables, fills them through AppgenSymbols and reads them back two ways: by
 * enumeration, and as the table's own text with one "name = value" line per symbol in add order.
 * It also checks that disposing a service dialog twice releases it only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Clarion.ASL;
using Clarion.GEN;
using Xunit;
using static Applet;

// The template generator's symbol table (ClarionGEN), joined as the example host joins it: the test
// plays the generator (stubs/native/appgen.cpp), making the table and reading back what it holds.
public class GenSymbolsTests
{
    static GenSymbolsTests()
    {
        Win32ASL.Init();
    }

    static string Text(IntPtr table)
    {
        // The table's text comes back as an ANSI pointer.
        return Marshal.PtrToStringAnsi(SymbolTableText(table));
    }

    [Fact]
    public void AddedSymbolsAndValuesComeBackFromTheTable()
    {
        IntPtr table = NewSymbolTable();
        AppgenSymbols symbols = new AppgenSymbols(table);
        Assert.True(symbols.Add("NAME", "Customer"));
        Assert.True(symbols.Add("COUNT", (object)3));
        Assert.True(symbols.Add("FIELD", "ID", 1));
        Assert.Equal(new[] { "NAME", "COUNT", "FIELD" }, symbols.ToList());
        // An indexed add is written as name[index].
        Assert.Equal("NAME = Customer\nCOUNT = 3\nFIELD[1] = ID\n", Text(table));

        int open = OpenServiceDlgs();
        ServiceDialog dialog = new ServiceDialog(NewServiceDlg());
        dialog.Dispose();
        // The second Dispose must not release the dialog again, so the open count returns to where
        // it was.
        dialog.Dispose();
        Assert.Equal(open, OpenServiceDlgs());
    }

    [Fact]
    public void AddWithoutANameGoesToTheSymbolLastNamedAndReplacesItsValue()
    {
        IntPtr table = NewSymbolTable();
        AppgenSymbols symbols = new AppgenSymbols(table);
        // With no symbol named yet there is nothing to add a value to.
        Assert.False(symbols.Add("no symbol yet"));
        symbols.Add("A", "a");
        symbols.Add("B", "b");
        Assert.Equal("B", symbols.CurrentSymbol);
        // Goes to B, the last symbol named, and replaces b; a bool is written as True.
        Assert.True(symbols.Add(true));
        Assert.Equal("A = a\nB = True\n", Text(table));
    }

    [Fact]
    public void EnumeratorHasNoCurrentOutsideTheSymbolsAndNoneInAnEmptyTable()
    {
        IEnumerator<string> empty = new AppgenSymbols(NewSymbolTable()).GetEnumerator();
        Assert.False(empty.MoveNext());
        Assert.Null(empty.Current);

        AppgenSymbols symbols = new AppgenSymbols(NewSymbolTable());
        symbols.Add("A", "a");
        IEnumerator<string> e = symbols.GetEnumerator();
        // Current is null before the first MoveNext, after the end and after Dispose.
        Assert.Null(e.Current);
        Assert.True(e.MoveNext());
        Assert.Equal("A", e.Current);
        Assert.False(e.MoveNext());
        Assert.Null(e.Current);
        Assert.False(e.MoveNext());
        e.Dispose();
        Assert.Null(e.Current);
    }

    [Fact]
    public void AfterDisposeNothingIsAddedOrEnumerated()
    {
        IntPtr table = NewSymbolTable();
        AppgenSymbols symbols = new AppgenSymbols(table);
        symbols.Add("A", "a");
        symbols.Dispose();
        // A disposed wrapper refuses adds and enumerates nothing, while the table keeps what was
        // added before.
        Assert.False(symbols.Add("B", "b"));
        Assert.Empty(symbols);
        Assert.Equal("A = a\n", Text(table));
    }
}
