using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using __Clarion;

namespace Clarion.PRJ
{
    /// <summary>
    /// Enumeration of a project node kind.
    /// </summary>
    [ComVisible(true), Serializable]
    public enum PRJNodeKind
    {
        PNKproject = 0,
        PNKtitle = 1,
        PNKinclude = 2,
        PNKgensource = 3,
        PNKextsource = 4,
        PNKlibrary = 5,
        PNKtarget = 6,
        PNKrunfile = 7,
        PNKdriver = 8,
        PNKappicon = 9,
        PNKrsvd3 = 10,
        PNKrsvd4 = 11,
        PNKuser = 12,
        PNKuser2 = 13,
        PNKuser3 = 14,
        PNKuser4 = 15,
    }

    /// <summary>
    /// Enumeration of the results of a make.
    /// </summary>
    [ComVisible(true), Serializable, Flags]
    public enum MakeResult
    {
        /// <summary>
        /// Flags values combine: a make with errors and warnings yields 6 (Errors | Warnings).
        /// Success is zero, so HasFlag(Success) is true for every result; compare with == Success
        /// instead.
        /// </summary>
        Success = 0x00,
        UserCanceled = 0x01,
        Errors = 0x02,
        Warnings = 0x04,
    }

    /// <summary>
    /// Enumeration of the pragma kinds.
    /// </summary>
    [ComVisible(true), Serializable]
    public enum PragmaType
    {
        Call = 0,
        Check = 1,
        Data = 2,
        Debug = 3,
        Define = 4,
        Expr = 5,
        Link_option = 6,
        Module = 7,
        Name = 8,
        Optimize = 9,
        Option = 10,
        Warn = 11,

    }

    /// <summary>
    /// Enumeration of the model types.
    /// </summary>
    [ComVisible(true), Serializable]
    public enum ModelTypeEnum
    {
        Dll = 0,
        Lib = 1,
        CustomDll = 2,
    }

    /// <summary>
    /// Enumeration of the destination types.
    /// </summary>
    [ComVisible(true), Serializable]
    public enum DestTypeEnum
    {
        Exe = 0,
        Dll = 1,
        Lib = 2,
    }

    /// <summary>
    /// Enumeration of the target operating systems.
    /// </summary>
    [ComVisible(true), Serializable]
    public enum OSTypeEnum
    {
        Win32 = 0,
        Win64 = 1,
    }


    interface IPragmaData
    {
        string Name
        {
            set;
            get;
        }
        string Value
        {
            set;
            get;
        }
        PragmaType Type
        {
            set;
            get;
        }

    }

    public partial class Pragma
    {
        IPragmaData data;

        public Pragma(PragmaType type, string name, string value)
        {
            data = new DotNetData(type, name, value);
        }

        unsafe public Pragma(__Clarion.IPragmaEx* b)
        {
            if (b == null)
            {
                throw new ArgumentException("Pragma cannot be NULL", "b");
            }
            data = new PragmaExData(b);
        }

        public virtual string Name
        {
            get
            {
                return data.Name;
            }
            set
            {
                data.Name = value;
            }
        }

        public virtual string Value
        {
            get
            {
                return data.Value;
            }
            set
            {
                data.Value = value;
            }
        }

        public virtual PragmaType Type
        {
            get
            {
                return data.Type;
            }
            set
            {
                data.Type = value;
            }
        }

        public override string ToString()
        {
            return Type.ToString() + "(" + Name + "=>" + Value + ")";
        }


        private unsafe partial class PragmaExData : IPragmaData, IDisposable
        {

            __Clarion.IPragmaEx* @base;

            internal PragmaExData(__Clarion.IPragmaEx* b)
            {
                @base = b;
            }

            /// <summary>
            /// Each property uses its own slot number, one to read and another to write: 1 and 2
            /// for the name, 3 and 4 for the value, 5 and 6 for the type.
            /// </summary>
            public string Name
            {
                get { return Module1.Text(@base, 1); }
                set { Module1.SetText(@base, 2, value); }
            }

            public string Value
            {
                get { return Module1.Text(@base, 3); }
                set { Module1.SetText(@base, 4, value); }
            }

            public PragmaType Type
            {
                get { return (PragmaType)Module1.Int(@base, 5); }
                set { Module1.SetInt(@base, 6, (int)value); }
            }

            /// <summary>
            /// The disposing flag is not used: the native object is released whether Dispose or a
            /// subclass calls this.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (@base != null)
                {
                    Module1.Release(@base);
                    @base = null;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private class DotNetData : IPragmaData
        {
            string passedName;
            string passedValue;
            PragmaType passedType;

            public DotNetData(PragmaType type, string name, string value)
            {
                passedType = type;
                passedName = name;
                passedValue = value;
            }

            public virtual string Name
            {
                get
                {
                    return passedName;
                }
                set
                {
                    passedName = value;
                }
            }

            public virtual string Value
            {
                get
                {
                    return passedValue;
                }
                set
                {
                    passedValue = value;
                }
            }

            public virtual PragmaType Type
            {
                get
                {
                    return passedType;
                }
                set
                {
                    passedType = value;
                }
            }
        }


        public override bool Equals(object obj)
        {
            Pragma pg = obj as Pragma;
            if (pg != null)
            {
                return this.Name.Equals(pg.Name) && this.Value.Equals(pg.Value) && this.Type == pg.Type;
            }
            else
            {
                return base.Equals(obj);
            }
        }
    }

    /// <summary>
    /// Read-only counterpart of IPragmaData: a set command's name and value can be read but not
    /// changed.
    /// </summary>
    interface ISetData
    {
        string Name
        {
            get;
        }
        string Value
        {
            get;
        }

    }

    public partial class SetCommand
    {
        ISetData data;

        public SetCommand(string name, string value)
        {
            data = new DotNetSet(name, value);
        }

        unsafe public SetCommand(ISet* b)
        {
            data = new SetData(b);
        }

        public virtual string Name
        {
            get
            {
                return data.Name;
            }
        }

        public virtual string Value
        {
            get
            {
                return data.Value;
            }
        }


        private unsafe partial class SetData : ISetData, IDisposable
        {

            /// <summary>
            /// Native set object, read through slot 1 for the name and slot 2 for the value, and
            /// cleared to null when released.
            /// </summary>
            ISet* @base;

            internal SetData(ISet* b)
            {
                @base = b;
            }

            public string Name
            {
                get { return Module1.Text(@base, 1); }
            }

            public string Value
            {
                get { return Module1.Text(@base, 2); }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (@base != null)
                {
                    Module1.Release(@base);
                    @base = null;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        private class DotNetSet : ISetData
        {
            string passedName;
            string passedValue;


            public DotNetSet(string name, string value)
            {
                passedValue = value;
                passedName = name;
            }

            public virtual string Name
            {
                get
                {
                    return passedName;
                }
            }

            public virtual string Value
            {
                get
                {
                    return passedValue;
                }
            }
        }
    }

    [DefaultMember("Item")]
    public class SetCommandList : List<SetCommand>
    {
        /// <summary>
        /// Scans in list order and stops at the first match; an empty list returns false.
        /// </summary>
        public bool Contains(string command)
        {
            foreach (SetCommand setCommand in this)
            {
                // Names match under invariant culture, ignoring case, so "path" finds a command
                // named "PATH".
                if (setCommand.Name.Equals(command, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }



    }

    public partial class ProjectCompile : IDisposable
    {
        List<Pragma> pragmas;
        /// <summary>
        /// Native compile entry, released once by Dispose and then set to null.
        /// </summary>
        unsafe IProjectFile* @base;

        internal unsafe ProjectCompile(IProjectFile* file)
        {
            @base = file;
            pragmas = new List<Pragma>();
            Module1.AddPragmas(file, pragmas);
        }

        public unsafe string FileName
        {
            get { return Module1.Text(@base, 1); }
        }

        /// <summary>
        /// The pragmas given with this compile entry.
        /// </summary>
        public List<Pragma> Pragmas
        {
            get { return pragmas; }
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (@base != null)
            {
                Module1.Release(@base);
                @base = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


    }

    [DefaultMember("Item")]
    public class ProjectCompileList : List<ProjectCompile>
    {
        unsafe IProjectFiles* @base;

        /// <summary>
        /// Stores the native file collection it was built from; entries are added by
        /// PRJFile.AddStringData, not by this class.
        /// </summary>
        unsafe public ProjectCompileList(IProjectFiles* p)
        {
            @base = p;
        }

        public bool Contains(string fileName)
        {
            foreach (ProjectCompile prj in this)
            {
                // File names are compared ignoring case, as the file system of the IDE's host
                // does, so "Main.src" and "MAIN.SRC" name the same file.
                if (string.Equals(prj.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A named file together with the flag the engine gave for it, which Item reads back from the
    /// native project.
    /// </summary>
    public class GeneratedFile
    {
        private string name;
        private bool generated;


        public GeneratedFile(string name, bool generated)
        {
            this.name = name;
            this.generated = generated;
        }

        public string Name { get { return name; } }
        public bool IsGenerated { get { return generated; } }

    }

    /// <summary>
    /// Receives reports while a make runs. Maker.Make wraps the implementation in a native callback
    /// object for the length of the call and deletes it once the call returns.
    /// </summary>
    public interface IPrjCallBack
    {
        bool Error(ProjectError errMsg);
        bool MakingSource(ProjectNode ipnode, bool before);
        bool CompilerEvent(ProjectEvent evnt);
        bool CompilerProgress(ProjectProgress evnt);
        bool CompilerFrontFinished();
        bool CompileFinished();
        void AbortMessage(ProjectEvent abortEvent);
        bool ShouldContinue();
        void CreatingFile(string fName);
        void OpeningFile(string fName);
        void FileNotFound(string fName);
    }

    public partial class PRJFile : IDisposable
    {
        /// <summary>
        /// Null until the first AddStringData call creates the native project; all lists below stay
        /// null until then too.
        /// </summary>
        unsafe IProject* @base;
        /// <summary>
        /// Shared by every PRJFile; cleared only by PrjUnloaded.
        /// </summary>
        static unsafe IApplet* prjApp = null;

        List<GeneratedFile> links;
        ProjectCompileList compiles;
        List<GeneratedFile> includes;
        List<Pragma> pragmas;
        List<string> references;
        SetCommandList sets;

        public List<GeneratedFile> Links { get { return links; } }
        public ProjectCompileList Compiles { get { return compiles; } }
        public List<GeneratedFile> Includes { get { return includes; } }
        public List<Pragma> Pragmas { get { return pragmas; } }
        public List<string> References { get { return references; } }
        public SetCommandList Sets { get { return sets; } }

        internal unsafe IProject* Project { get { return @base; } }

        /// <summary>
        /// The native engine's applet, started on first use.
        /// </summary>
        internal static unsafe IApplet* Applet
        {
            get
            {
                // The first access loads the engine through PrjInit; later accesses return the
                // stored pointer.
                if (prjApp == null)
                    prjApp = PrjInit.Load();
                return prjApp;
            }
        }

        /// <summary>
        /// Hands the text to the native project (made on first use) and adds the commands it now
        /// holds beyond those already listed. Returns the engine's error, or null when the whole
        /// text was parsed.
        /// </summary>
        unsafe string AddStringData(string text)
        {
            // The first call creates the native project and the empty lists; later calls parse
            // into that same project.
            if (@base == null)
            {
                IApplet* app = Applet;
                // Calls the function in slot 0 of the applet, which returns a new native project.
                @base = ((delegate* unmanaged[Cdecl]<IApplet*, IProject*>)Module1.Slot(app, 0))(app);
                links = new List<GeneratedFile>();
                includes = new List<GeneratedFile>();
                pragmas = new List<Pragma>();
                references = new List<string>();
                sets = new SetCommandList();
            }
            IntPtr nativeText = Marshal.StringToHGlobalAnsi(text);
            // Slot 1 parses the text into the project and returns a pointer to error text, or
            // null.
            sbyte* error = ((delegate* unmanaged[Cdecl]<IProject*, sbyte*, sbyte*>)Module1.Slot(@base, 1))(@base, (sbyte*)nativeText);
            // The text buffer is freed right after the parse, before the project's contents are
            // read back.
            Marshal.FreeHGlobal(nativeText);

            Module1.AddPragmas(@base, pragmas);
            // Copies only indexes the list does not yet hold: with 3 sets listed and a count of 5,
            // entries 3 and 4 are added.
            for (int i = sets.Count; i < Module1.Int(@base, 4); i++)
                sets.Add(new SetCommand((ISet*)Module1.Get(@base, 5, i)));
            // The file collection is fetched again on each call, but the compile list keeps the
            // collection from its first creation.
            IProjectFiles* files = ((delegate* unmanaged[Cdecl]<IProject*, IProjectFiles*>)Module1.Slot(@base, 6))(@base);
            if (compiles == null)
                compiles = new ProjectCompileList(files);
            // Compile entries are appended the same way, starting at the current list length and
            // ending at the collection's count from slot 0.
            for (int i = compiles.Count; i < Module1.Int(files, 0); i++)
                compiles.Add(new ProjectCompile((IProjectFile*)Module1.Get(files, 1, i)));
            // Links (kind 0), includes (1) and references (2): a count at slot 7, each at slot 8.
            bool generated;
            for (int i = links.Count; i < Module1.Int(@base, 7, 0); i++)
                links.Add(new GeneratedFile(Item(0, i, out generated), generated));
            for (int i = includes.Count; i < Module1.Int(@base, 7, 1); i++)
                includes.Add(new GeneratedFile(Item(1, i, out generated), generated));
            for (int i = references.Count; i < Module1.Int(@base, 7, 2); i++)
                references.Add(Item(2, i, out generated));
            // The lists have already been updated here, so even when the parse reports an error,
            // whatever the engine added stays in them.
            return error == null ? null : new string(error);
        }

        /// <summary>
        /// Reads one name of the given kind through slot 8; the engine writes a non-zero flag when
        /// the file is generated. The references loop discards that flag.
        /// </summary>
        unsafe string Item(int kind, int index, out bool generated)
        {
            int isGenerated;
            sbyte* name = ((delegate* unmanaged[Cdecl]<IProject*, int, int, int*, sbyte*>)Module1.Slot(@base, 8))(@base, kind, index, &isGenerated);
            // The name pointer is copied into a managed string, so the result does not depend on
            // the native buffer afterwards.
            generated = isGenerated != 0;
            return new string(name);
        }

        /// <summary>
        /// Releases the compile entries and this file's hold on the native project.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (@base != null)
            {
                // Compile entries are managed objects, so they are disposed only on an explicit
                // Dispose and not during finalization.
                if (disposing)
                {
                    foreach (ProjectCompile compile in compiles)
                        compile.Dispose();
                }
                Module1.Release(@base);
                @base = null;
            }
        }


        /// <summary>
        /// After this call, the next Applet access runs the engine's initialization again, since
        /// PrjInit's flag is cleared too.
        /// </summary>
        unsafe public static void PrjUnloaded()
        {
            prjApp = null;
            PrjInit.Unloaded();
        }

        /// <summary>
        /// Passing null starts a new project; passing an existing root adds the text to it and
        /// returns that same object.
        /// </summary>
        public static PRJFile Merge(PRJFile oldRoot, string text)
        {
            PRJFile prj;
            if (oldRoot == null)
                prj = new PRJFile();
            else
                prj = oldRoot;

            // A parse error gives null, even though an existing root passed in still keeps what
            // AddStringData added before the error.
            if (prj.AddStringData(text) != null)
                return null;

            return prj;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
