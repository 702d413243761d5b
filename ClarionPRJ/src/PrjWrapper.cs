using System;
using System.Runtime.InteropServices;
using __Clarion;

namespace Clarion.PRJ
{
    /// <summary>
    /// Enumeration CompilerType
    /// </summary>
    [ComVisible(true), Serializable]
    public enum CompilerType
    {
        /// <summary>
        /// Each member takes its value from the native CompType, so a cast between the two enums
        /// keeps the same meaning as long as this mapping stays one to one.
        /// </summary>
        Compiler = CompType.Comp,
        Assembler = CompType.Asml,
        Linker = CompType.Link,
        Generator = CompType.Gen,
        Project = CompType.Proj,
    };

    public class ProjectHelper
    {
        /// <summary>
        /// Maps the native component kind onto the public enum one case at a time instead of
        /// casting, so the public enum can be renumbered without changing callers.
        /// </summary>
        public static CompilerType Convert(CompType cc)
        {
            switch (cc)
            {
                case CompType.Comp:
                    return CompilerType.Compiler;
                case CompType.Asml:
                    return CompilerType.Assembler;
                case CompType.Link:
                    return CompilerType.Linker;
                case CompType.Gen:
                    return CompilerType.Generator;
                case CompType.Proj:
                    return CompilerType.Project;
            }
            // Any CompType value not matched above falls back to Compiler rather than throwing, so
            // an unknown native kind is reported as a compiler event.
            return CompilerType.Compiler;
        }
    }



    /// <summary>
    /// Project node passed to the PRJ call-backs
    /// </summary>
    public class ProjectNode
    {
        private string nodeName;
        private CompilerType comp;
        private string cause;

        internal ProjectNode(string name, CompilerType compileType)
        {
            nodeName = name;
            comp = compileType;
        }

        /// <summary>
        /// Cause is the only settable member here. Name and CompileType have no setter; only the
        /// internal constructor, used when the project engine reports a node, sets them.
        /// </summary>
        public string Cause
        {
            get
            {
                return this.cause;
            }
            set
            {
                this.cause = value;
            }
        }


        public CompilerType CompileType
        {
            get
            {
                return this.comp;
            }
        }


        public string Name
        {
            get
            {
                return this.nodeName;
            }
        }
    };


    /// <summary>
    /// Compiler call-back even for information
    /// For example, code scanner is doing a pass or somesuch.
    /// </summary>
    public class ProjectEvent
    {
        private string message;
        private string fName;
        private CompilerType compileType;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectEvent(string m, string f, CompilerType cc)
        {
            message = m;
            fName = f;
            compileType = cc;
        }

        /// <summary>
        /// Message, if any, of event
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }
        }

        /// <summary>
        /// FileName being compiled
        /// </summary>
        public string SourceFile
        {
            get
            {
                return this.fName;
            }
        }

        /// <summary>
        /// Which component had this event
        /// </summary>
        public CompilerType CompileType
        {
            get
            {
                return this.compileType;
            }
        }
    };

    /// <summary>
    /// ProjectError compiler class for problems found
    /// </summary>
    public class ProjectError : System.CodeDom.Compiler.CompilerError
    {
        CompilerType compileType;

        /// <summary>
        /// The error number is always the string "0".
        /// </summary>
        public ProjectError(string m, string f,bool err, CompilerType cc, uint ln, uint c)
            : base(f, (int)ln, (int)c, "0", m)
        {
            IsWarning = !err;
            compileType = cc;
        }

        public CompilerType CompileType
        {
            get
            {
                return compileType;
            }
        }
    };


    public class ProjectProgress
    {
        private uint line;
        private uint position;
        private uint fileSize;

        /// <summary>
        /// The arguments are stored as given with no check, so Position may exceed FileSize. A
        /// progress ratio such as 512 of 2048 giving 25% has to guard against a FileSize of zero.
        /// </summary>
        public ProjectProgress(uint l, uint p, uint s)
        {
            line = l;
            position = p;
            fileSize = s;
        }

        /// <summary>
        /// Current Line of File
        /// </summary>
        public UInt32 Line
        {
            get
            {
                return this.line;
            }
        }

        /// <summary>
        /// Current position in file
        /// </summary>
        public UInt32 Position
        {
            get
            {
                return this.position;
            }
        }

        /// <summary>
        /// Total Size of file
        /// </summary>
        public UInt32 FileSize
        {
            get
            {
                return this.fileSize;
            }
        }

    }
    /// <summary>
    /// Class PrjInit
    /// 
    /// Designed to make sure that Source Gen is loaded an initialized properly
    /// </summary>
    class PrjInit
    {
        /// <summary>
        /// Static, so the flag is shared by the whole AppDomain. It returns to false only through
        /// Unloaded.
        /// </summary>
        static bool initialized = false;

        internal static void Unloaded()
        {
            initialized = false;
        }

        /// <summary>
        /// Starts the native project engine once and hands back its applet.
        /// </summary>
        internal static unsafe IApplet* Load()
        {
            if (!initialized)
            {
                Module1.PrjInitialize();
                initialized = true;
            }
            return Module1.PrjGetApplet();
        }
    };

    public partial class Maker
    {
        /// <summary>
        /// This static field is shadowed by the redPath parameter of Make, so the argument passed
        /// in never reaches the field through this overload.
        /// </summary>
        static string redPath;

        /// <summary>
        /// Initiates a make on a prj file
        /// </summary>
        /// <param name="prjFile">Project File to Make</param>
        /// <param name="version">Version to make</param>
        /// <returns>Result of Make process</returns>
        public static MakeResult Make(string prjFile, IPrjCallBack callBack, string version, string redPath, string section, bool changeDir)
        {
            return Make(null, prjFile, callBack, version, redPath, section,changeDir);
        }

        /// <summary>
        /// Makes prj, or the project file prjFile when prj is null, through the native engine,
        /// which reports to callBack as it goes.
        /// </summary>
        static unsafe MakeResult Make(PRJFile prj, string prjFile, IPrjCallBack callBack, string version, string redPath, string section, bool changeDir)
        {
            IApplet* app = PRJFile.Applet;
            CPrjCallBack* nativeCallBack = Module1.NewCallBack(callBack);
            IntPtr file = Marshal.StringToHGlobalAnsi(prjFile);
            IntPtr ver = Marshal.StringToHGlobalAnsi(version);
            IntPtr red = Marshal.StringToHGlobalAnsi(redPath);
            IntPtr sec = Marshal.StringToHGlobalAnsi(section);
            try
            {
                return (MakeResult)((delegate* unmanaged[Cdecl]<IApplet*, IProject*, sbyte*, CPrjCallBack*, sbyte*, sbyte*, sbyte*, int, int>)Module1.Slot(app, 1))(
                    app, prj == null ? null : prj.Project, (sbyte*)file, nativeCallBack, (sbyte*)ver, (sbyte*)red, (sbyte*)sec, changeDir ? 1 : 0);
            }
            finally
            {
                Marshal.FreeHGlobal(file);
                Marshal.FreeHGlobal(ver);
                Marshal.FreeHGlobal(red);
                Marshal.FreeHGlobal(sec);
                Module1.DeleteCallBack(nativeCallBack);
            }
        }

    }

}
