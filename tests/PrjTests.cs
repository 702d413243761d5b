/*
 * Parses and merges project text into PRJFile objects, and runs Maker.Make on projects written to
 * disk while recording each callback. xUnit makes a new instance per test, so each test gets its
 * own temporary folder, created in the constructor and deleted in Dispose. A make is judged by
 * three things: its MakeResult, the exact sequence of callbacks the recorder saw, and whether the
 * target file appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clarion.PRJ;
using Xunit;

// Project text parsed or merged into a PRJFile, and projects made, through the native project
// engine (stubs/native/sourcegen.cpp).
public class PrjTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "prj" + Guid.NewGuid().ToString("N"));

    public PrjTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Records every callback as text in call order and returns true from each so the make goes on;
    /// ShouldContinue returns Continue, which lets a test cancel.
    /// </summary>
    class Recorder : IPrjCallBack
    {
        public readonly List<string> Calls = new List<string>();
        public readonly List<ProjectError> Errors = new List<ProjectError>();
        public bool Continue = true;

        public bool Error(ProjectError e) { Errors.Add(e); Calls.Add("Error"); return true; }
        public bool MakingSource(ProjectNode n, bool before) { Calls.Add("MakingSource " + n.Name + " " + n.CompileType + " " + before); return true; }
        public bool CompilerEvent(ProjectEvent e) { Calls.Add("CompilerEvent " + e.CompileType); return true; }
        public bool CompilerProgress(ProjectProgress p) { Calls.Add("Progress " + p.Line + " " + p.Position + " " + p.FileSize); return true; }
        public bool CompilerFrontFinished() { Calls.Add("CompilerFrontFinished"); return true; }
        public bool CompileFinished() { Calls.Add("CompileFinished"); return true; }
        public void AbortMessage(ProjectEvent e) { Calls.Add("AbortMessage " + e.Message); }
        public bool ShouldContinue() { Calls.Add("ShouldContinue"); return Continue; }
        public void CreatingFile(string f) { Calls.Add("CreatingFile " + f); }
        /// <summary>
        /// Reduced to the file name so the recorded text does not depend on the temporary folder.
        /// </summary>
        public void OpeningFile(string f) { Calls.Add("OpeningFile " + Path.GetFileName(f)); }
        public void FileNotFound(string f) { Calls.Add("FileNotFound " + f); }
    }

    // Writes the sources (name, text, ...) and a project compiling the given ones into t.out.
    MakeResult Make(Recorder recorder, string compiles, params string[] sources)
    {
        // sources alternates file name and text, so it must have an even length.
        for (int i = 0; i < sources.Length; i += 2)
            File.WriteAllText(Path.Combine(dir, sources[i]), sources[i + 1]);
        string project = Path.Combine(dir, "p.prj");
        // The target line always comes last and names t.out in the same folder.
        File.WriteAllText(project, compiles + "target t.out\n");
        return Maker.Make(project, recorder, "1", "", "", true);
    }

    [Fact]
    public void ProjectTextIsParsedIntoCommands()
    {
        PRJFile prj = PRJFile.Merge(null, "Define(maxlen=>256)\nset Release=on\ncompile a.src Check(stack=>on)\n" +
            "link x.lib generated\ninclude e.inc\nreference Data\n");

        Assert.Equal(new Pragma(PragmaType.Define, "maxlen", "256"), prj.Pragmas[0]);
        // Contains finds the set by the lower-case name, though it was written Release.
        Assert.True(prj.Sets.Contains("release"));
        Assert.Equal("on", prj.Sets[0].Value);
        Assert.Equal("a.src", prj.Compiles[0].FileName);
        Assert.Equal("Check(stack=>on)", prj.Compiles[0].Pragmas[0].ToString());
        Assert.Equal("x.lib", prj.Links[0].Name);
        Assert.True(prj.Links[0].IsGenerated);
        Assert.False(prj.Includes[0].IsGenerated);
        Assert.Equal(new[] { "Data" }, prj.References);
        prj.Pragmas[0].Value = "512";
        // ToString rebuilds the text from the current value.
        Assert.Equal("Define(maxlen=>512)", prj.Pragmas[0].ToString());
        prj.Dispose();
    }

    [Fact]
    public void MakeReportsEachStepAndCreatesTheTarget()
    {
        Recorder r = new Recorder();
        Assert.Equal(MakeResult.Success, Make(r, "compile a.src\n", "a.src", "line one\nline two\n"));
        // Progress gives the line number, the position after that line and the file size: "line
        // one\n" and "line two\n" are 9 bytes each, so 9 then 18 of 18. ShouldContinue is asked
        // once before the sources and once before the linker.
        Assert.Equal(new[]
        {
            "OpeningFile p.prj", "CompilerEvent Project", "ShouldContinue",
            "MakingSource a.src Compiler True", "OpeningFile a.src", "Progress 1 9 18", "Progress 2 18 18",
            "MakingSource a.src Compiler False", "CompilerFrontFinished", "ShouldContinue",
            "MakingSource t.out Linker True", "CreatingFile t.out", "MakingSource t.out Linker False", "CompileFinished",
        }, r.Calls);
        Assert.True(File.Exists(Path.Combine(dir, "t.out")));
    }

    [Fact]
    public void MergeAddsToTheExistingFile()
    {
        PRJFile prj = PRJFile.Merge(null, "compile a.src\n");
        // Merge adds to the PRJFile it is given and returns that same object.
        Assert.Same(prj, PRJFile.Merge(prj, "compile b.src\nset x=1\n"));
        Assert.Equal(new[] { "a.src", "b.src" }, prj.Compiles.ConvertAll(c => c.FileName));
        Assert.Single(prj.Sets);
    }

    [Fact]
    public void UnparsableTextGivesNullAndKeepsTheLinesBefore()
    {
        PRJFile prj = PRJFile.Merge(null, "set a=1\n");
        // Parsing stops at the bad line: b.src is already added to prj, c.src never is, and Merge
        // gives null.
        Assert.Null(PRJFile.Merge(prj, "compile b.src\nnot a command\ncompile c.src\n"));
        Assert.Equal(new[] { "b.src" }, prj.Compiles.ConvertAll(c => c.FileName));
        // A Define with no value cannot be parsed.
        Assert.Null(PRJFile.Merge(null, "Define(maxlen)\n"));
    }

    [Fact]
    public void MissingSourceIsReportedAndGivesErrors()
    {
        Recorder r = new Recorder();
        // The missing source is reported and the make still goes on to a.src, but the result is
        // Errors and no target is made.
        Assert.Equal(MakeResult.Errors, Make(r, "compile gone.src\ncompile a.src\n", "a.src", "x\n"));
        Assert.Contains("FileNotFound gone.src", r.Calls);
        Assert.Contains("MakingSource a.src Compiler True", r.Calls);
        Assert.False(File.Exists(Path.Combine(dir, "t.out")));
    }

    [Fact]
    public void ErrorLineGivesErrorsWithItsPlace()
    {
        Recorder r = new Recorder();
        Assert.Equal(MakeResult.Errors, Make(r, "compile a.src\n", "a.src", "ok\nbad !error broken thing\n"));
        ProjectError e = Assert.Single(r.Errors);
        Assert.Equal("a.src", e.FileName);
        Assert.Equal(2, e.Line);
        Assert.Equal(5, e.Column);
        Assert.Equal("broken thing", e.ErrorText);
        Assert.False(e.IsWarning);
    }

    [Fact]
    public void ShouldContinueFalseCancels()
    {
        Recorder r = new Recorder { Continue = false };
        Assert.Equal(MakeResult.UserCanceled, Make(r, "compile a.src\n", "a.src", "x\n"));
        // Cancelling at the first ShouldContinue makes nothing, and AbortMessage gets "make
        // canceled".
        Assert.Equal(new[] { "OpeningFile p.prj", "CompilerEvent Project", "ShouldContinue", "AbortMessage make canceled" }, r.Calls);
    }

    [Fact]
    public void WarningLineGivesWarningsAndStillCreatesTheTarget()
    {
        Recorder r = new Recorder();
        Assert.Equal(MakeResult.Warnings, Make(r, "compile a.src\n", "a.src", "x !warning unused\n"));
        ProjectError e = Assert.Single(r.Errors);
        Assert.Equal("unused", e.ErrorText);
        Assert.True(e.IsWarning);
        // Warnings alone still let the linker create the target.
        Assert.True(File.Exists(Path.Combine(dir, "t.out")));
    }

    [Fact]
    public void CompileListContainsComparesNamesIgnoringCase()
    {
        ProjectCompileList compiles = PRJFile.Merge(null, "compile Main.src\n").Compiles;
        Assert.True(compiles.Contains("Main.src"));
        Assert.True(compiles.Contains("main.src"));
        // Whole names are compared, ignoring case; a name without its extension does not match.
        Assert.False(compiles.Contains("Main"));
    }
}
