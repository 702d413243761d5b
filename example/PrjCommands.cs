// Project commands: parse or merge project files into one PRJFile and print the commands it holds;
// make a project file, printing each callback of the project engine as it arrives.
using System;
using System.IO;
using Clarion.PRJ;

static class PrjCommands
{
    // prj-parse <project file> [<project file> ...]: the later files are merged into the first.
    public static int Parse(string[] files)
    {
        // Starts as null so that Merge parses the first file on its own and merges each later one
        // into what came before.
        PRJFile prj = null;
        foreach (string file in files)
        {
            prj = PRJFile.Merge(prj, File.ReadAllText(file));
            // A null from Merge stops the command with 1 at the first file that fails, before
            // anything is printed.
            if (prj == null)
            {
                Console.WriteLine(file + ": cannot be parsed");
                return 1;
            }
        }
        // Still null only when no file was named, which gives exit code 2, the code Program uses
        // for a bad command line.
        if (prj == null)
            return 2;
        foreach (Pragma pragma in prj.Pragmas)
            Console.WriteLine(pragma);
        foreach (SetCommand set in prj.Sets)
            Console.WriteLine("set " + set.Name + "=" + set.Value);
        foreach (ProjectCompile compile in prj.Compiles)
            Console.WriteLine("compile " + compile.FileName + string.Concat(compile.Pragmas.ConvertAll(p => " " + p)));
        foreach (GeneratedFile link in prj.Links)
            Console.WriteLine("link " + link.Name + (link.IsGenerated ? " generated" : ""));
        foreach (GeneratedFile include in prj.Includes)
            Console.WriteLine("include " + include.Name + (include.IsGenerated ? " generated" : ""));
        foreach (string reference in prj.References)
            Console.WriteLine("reference " + reference);
        prj.Dispose();
        return 0;
    }

    // prj-make <project file> [version] [redirection] [section]
    public static int Make(string[] args)
    {
        // Missing optional arguments go in as empty strings through Arg, so "prj-make a.prj 9"
        // passes "9", "" and "".
        MakeResult result = Maker.Make(args[0], new PrintingCallBack(), Arg(args, 1), Arg(args, 2), Arg(args, 3), true);
        Console.WriteLine("result: " + result);
        // Any result but MakeResult.Success gives exit code 1.
        return result == MakeResult.Success ? 0 : 1;
    }

    static string Arg(string[] args, int i)
    {
        return i < args.Length ? args[i] : "";
    }

    /// <summary>
    /// Prints one line for each callback as it arrives; every callback that answers returns true,
    /// ShouldContinue included.
    /// </summary>
    class PrintingCallBack : IPrjCallBack
    {
        public bool Error(ProjectError e)
        {
            // Printed as "Warning" or "Error", then the file with line and column in brackets, the
            // compile type and the message text.
            Console.WriteLine((e.IsWarning ? "Warning " : "Error ") + e.FileName + "(" + e.Line + "," + e.Column + ") " + e.CompileType + ": " + e.ErrorText);
            return true;
        }
        public bool MakingSource(ProjectNode node, bool before)
        {
            Console.WriteLine("MakingSource " + node.Name + " " + node.CompileType + (before ? " before" : " after"));
            return true;
        }
        public bool CompilerEvent(ProjectEvent e)
        {
            Console.WriteLine("CompilerEvent " + e.CompileType + " " + e.SourceFile + ": " + e.Message);
            return true;
        }
        public bool CompilerProgress(ProjectProgress p)
        {
            Console.WriteLine("CompilerProgress line " + p.Line + ", " + p.Position + " of " + p.FileSize);
            return true;
        }
        public bool CompilerFrontFinished()
        {
            Console.WriteLine("CompilerFrontFinished");
            return true;
        }
        public bool CompileFinished()
        {
            Console.WriteLine("CompileFinished");
            return true;
        }
        public void AbortMessage(ProjectEvent e)
        {
            Console.WriteLine("AbortMessage " + e.SourceFile + ": " + e.Message);
        }
        public bool ShouldContinue()
        {
            Console.WriteLine("ShouldContinue");
            return true;
        }
        public void CreatingFile(string name) { Console.WriteLine("CreatingFile " + name); }
        public void OpeningFile(string name) { Console.WriteLine("OpeningFile " + name); }
        public void FileNotFound(string name) { Console.WriteLine("FileNotFound " + name); }
    }
}
