// Stand-in for the native project engine (SourceGen.dll) that ClarionPRJ loads: it parses
// project text line by line into commands, keeps them, and makes a project by walking its compile
// entries (opening each source, reporting its lines and the lines marked as errors or warnings,
// then creating the target file). Not a compiler. The syntax is in the README.
// ClarionPRJ calls the classes below through their vtables: the slot order is the order of the virtual
// methods as declared here. Objects handed out as IPragmaEx, ISet, IProjectFile and IProject are
// counted; slot 0 (Release) drops the caller's count. IProjectFiles belongs to its project.
#include <fstream>
#include <sstream>
#include <string>
#include <vector>
#include <unistd.h>

enum CompType { Comp, Asml, Link, Gen, Proj };
enum MakeResult { Success = 0, UserCanceled = 1, Errors = 2, Warnings = 4 };
enum ListKind { LinkList, IncludeList, ReferenceList };

// The object through which the engine calls IPrjCallBack, laid out by ClarionPRJ (Module1.NewCallBack):
// its slots follow IPrjCallBack's order.
struct PrjCallBack {
    virtual int Error(const char* message, const char* file, int isError, int comp, unsigned line, unsigned column) = 0;
    virtual int MakingSource(const char* node, int comp, int before) = 0;
    virtual int CompilerEvent(const char* message, const char* file, int comp) = 0;
    virtual int CompilerProgress(unsigned line, unsigned position, unsigned size) = 0;
    virtual int CompilerFrontFinished() = 0;
    virtual int CompileFinished() = 0;
    virtual void AbortMessage(const char* message, const char* file, int comp) = 0;
    virtual int ShouldContinue() = 0;
    virtual void CreatingFile(const char* file) = 0;
    virtual void OpeningFile(const char* file) = 0;
    virtual void FileNotFound(const char* file) = 0;
};

// The pragma kinds, in the order and spelling of ClarionPRJ's PragmaType.
static const char* const pragmaTypes[] = { "Call", "Check", "Data", "Debug", "Define", "Expr",
    "Link_option", "Module", "Name", "Optimize", "Option", "Warn" };

template <class T> static T* Ref(T* o) { o->refs++; return o; }
static std::string Text(const char* s) { return s ? s : ""; }

struct PragmaEx final {  // IPragmaEx
    virtual void Release() { if (--refs == 0) delete this; }
    virtual const char* Name() { return name.c_str(); }
    virtual void SetName(const char* s) { name = Text(s); }
    virtual const char* Value() { return value.c_str(); }
    virtual void SetValue(const char* s) { value = Text(s); }
    virtual int Type() { return type; }
    virtual void SetType(int t) { type = t; }
    int refs = 1;
    int type = 0;
    std::string name, value;
};

struct SetEntry final {  // ISet
    virtual void Release() { if (--refs == 0) delete this; }
    virtual const char* Name() { return name.c_str(); }
    virtual const char* Value() { return value.c_str(); }
    int refs = 1;
    std::string name, value;
};

struct FileEntry final {  // IProjectFile: a compile entry and its own pragmas
    virtual void Release() { if (--refs == 0) delete this; }
    virtual const char* FileName() { return name.c_str(); }
    virtual unsigned PragmaCount() { return pragmas.size(); }
    virtual PragmaEx* GetPragma(unsigned i) { return Ref(pragmas[i]); }
    ~FileEntry() { for (PragmaEx* p : pragmas) p->Release(); }
    int refs = 1;
    std::string name;
    std::vector<PragmaEx*> pragmas;
};

struct FileList final {  // IProjectFiles
    virtual unsigned Count() { return files.size(); }
    virtual FileEntry* Get(unsigned i) { return Ref(files[i]); }
    std::vector<FileEntry*> files;
};

// "Type(name=>value)", as Pragma.ToString shows it; null when the text is not a pragma.
static PragmaEx* ParsePragma(const std::string& s)
{
    size_t open = s.find('('), arrow = s.find("=>", open);
    if (open == std::string::npos || arrow == std::string::npos || s.back() != ')')
        return nullptr;
    for (int t = 0; t < (int)(sizeof pragmaTypes / sizeof *pragmaTypes); t++) {
        if (s.compare(0, open, pragmaTypes[t]) == 0) {
            PragmaEx* p = new PragmaEx;
            p->type = t;
            p->name = s.substr(open + 1, arrow - open - 1);
            p->value = s.substr(arrow + 2, s.size() - arrow - 3);
            return p;
        }
    }
    return nullptr;
}

struct Named { std::string name; bool generated; };

struct Project final {  // IProject
    virtual void Release() { if (--refs == 0) delete this; }
    virtual const char* AddStringData(const char* text);
    virtual unsigned PragmaCount() { return pragmas.size(); }
    virtual PragmaEx* GetPragma(unsigned i) { return Ref(pragmas[i]); }
    virtual unsigned SetCount() { return sets.size(); }
    virtual SetEntry* GetSet(unsigned i) { return Ref(sets[i]); }
    virtual FileList* Compiles() { return &compiles; }
    virtual unsigned Count(int kind) { return lists[kind].size(); }
    virtual const char* Item(int kind, unsigned i, int* generated)
    {
        *generated = lists[kind][i].generated;
        return lists[kind][i].name.c_str();
    }
    ~Project()
    {
        for (PragmaEx* p : pragmas) p->Release();
        for (SetEntry* s : sets) s->Release();
        for (FileEntry* f : compiles.files) f->Release();
    }
    bool AddLine(const std::string& line);
    int refs = 1;
    std::vector<PragmaEx*> pragmas;
    std::vector<SetEntry*> sets;
    FileList compiles;
    std::vector<Named> lists[3];
    std::string target, error;
};

// One command line; false when it cannot be parsed (nothing of it is kept then).
bool Project::AddLine(const std::string& line)
{
    std::istringstream in(line);
    std::string word, arg, more;
    in >> word;
    if (word.empty() || word[0] == '!')
        return true;
    if (word == "set") {
        std::string rest;
        std::getline(in >> std::ws, rest);
        size_t eq = rest.find('=');
        if (eq == std::string::npos || eq == 0)
            return false;
        SetEntry* s = new SetEntry;
        s->name = rest.substr(0, eq);
        s->value = rest.substr(eq + 1);
        sets.push_back(s);
        return true;
    }
    if (word == "compile") {
        if (!(in >> arg))
            return false;
        FileEntry* f = new FileEntry;
        f->name = arg;
        while (in >> more) {
            PragmaEx* p = ParsePragma(more);
            if (!p) {
                f->Release();
                return false;
            }
            f->pragmas.push_back(p);
        }
        compiles.files.push_back(f);
        return true;
    }
    int kind = word == "link" ? LinkList : word == "include" ? IncludeList : word == "reference" ? ReferenceList : -1;
    if (kind >= 0 || word == "target") {
        in >> arg >> more;
        bool generated = more == "generated" && kind != ReferenceList;
        if (arg.empty() || (!more.empty() && !generated) || (in >> more))
            return false;
        if (kind < 0)
            target = arg;
        else
            lists[kind].push_back(Named{ arg, generated });
        return true;
    }
    std::string pragma = line.substr(line.find_first_not_of(" \t"));
    pragma.erase(pragma.find_last_not_of(" \t") + 1);
    PragmaEx* p = ParsePragma(pragma);
    if (p)
        pragmas.push_back(p);
    return p != nullptr;
}

// Keeps the commands line by line; at the first line it cannot parse it stops and answers why
// (the lines before it stay kept). Null when every line was parsed.
const char* Project::AddStringData(const char* text)
{
    std::istringstream in(Text(text));
    std::string line;
    for (unsigned n = 1; std::getline(in, line); n++) {
        if (!line.empty() && line.back() == '\r')
            line.pop_back();
        if (!AddLine(line)) {
            error = "line " + std::to_string(n) + ": cannot parse: " + line;
            return error.c_str();
        }
    }
    return nullptr;
}

static bool ReadFile(const std::string& name, std::string& text)
{
    std::ifstream in(name, std::ios::binary);
    std::ostringstream all;
    all << in.rdbuf();
    text = all.str();
    return (bool)in;
}

// Reports each line of a source, and an Error for each line holding "!error" or "!warning"
// (the text after the mark is the message, the mark's place the column).
static int Scan(PrjCallBack* cb, const std::string& file, const std::string& text)
{
    int result = Success;
    std::istringstream in(text);
    std::string line;
    unsigned position = 0;
    for (unsigned n = 1; std::getline(in, line); n++) {
        position += line.size() + 1;
        cb->CompilerProgress(n, position > text.size() ? text.size() : position, text.size());
        for (int isError = 1; isError >= 0; isError--) {
            const std::string mark = isError ? "!error" : "!warning";
            size_t at = line.find(mark);
            if (at == std::string::npos)
                continue;
            std::string message = line.substr(at + mark.size());
            message.erase(0, message.find_first_not_of(" \t"));
            message.erase(message.find_last_not_of(" \t\r") + 1);
            cb->Error(message.c_str(), file.c_str(), isError, Comp, n, at + 1);
            result |= isError ? Errors : Warnings;
        }
    }
    return result;
}

struct Applet final {  // IApplet
    virtual Project* NewProject() { return new Project; }
    virtual int Make(Project* prj, const char* prjFile, PrjCallBack* cb, const char* version,
                     const char* redPath, const char* section, int changeDir);
};

// Makes prj, or the project file prjFile when prj is null: each compile entry in turn (asking
// ShouldContinue before each step), then, without errors, the target. With changeDir, names are
// taken from the project file's folder.
int Applet::Make(Project* prj, const char* prjFile, PrjCallBack* cb, const char* version,
                 const char* redPath, const char* section, int changeDir)
{
    std::string prjName = Text(prjFile), text, cwd;
    int result = Success;
    if (prj) {
        prj = Ref(prj);
    } else {
        cb->OpeningFile(prjName.c_str());
        if (!ReadFile(prjName, text)) {
            cb->FileNotFound(prjName.c_str());
            return Errors;
        }
        prj = NewProject();
        if (const char* error = prj->AddStringData(text.c_str())) {
            cb->AbortMessage(error, prjName.c_str(), Proj);
            prj->Release();
            return Errors;
        }
    }
    size_t slash = prjName.rfind('/');
    if (changeDir && slash != std::string::npos) {
        char here[4096];
        cwd = getcwd(here, sizeof here) ? here : "";
        if (chdir(prjName.substr(0, slash + 1).c_str()) != 0)
            cwd.clear();
    }
    std::string event = "making " + prjName + " (version " + Text(version) + ", redirection " +
        Text(redPath) + ", section " + Text(section) + ")";
    cb->CompilerEvent(event.c_str(), prjName.c_str(), Proj);
    std::string made;
    bool canceled = false;
    for (FileEntry* f : prj->compiles.files) {
        if ((canceled = !cb->ShouldContinue()))
            break;
        const char* name = f->name.c_str();
        cb->MakingSource(name, Comp, 1);
        cb->OpeningFile(name);
        if (ReadFile(f->name, text)) {
            result |= Scan(cb, f->name, text);
            made += f->name + "\n";
        } else {
            cb->FileNotFound(name);
            result |= Errors;
        }
        cb->MakingSource(name, Comp, 0);
    }
    if (!canceled) {
        cb->CompilerFrontFinished();
        if (!(result & Errors) && !prj->target.empty() && !(canceled = !cb->ShouldContinue())) {
            const char* name = prj->target.c_str();
            cb->MakingSource(name, Link, 1);
            cb->CreatingFile(name);
            std::ofstream(prj->target) << made;
            cb->MakingSource(name, Link, 0);
        }
    }
    if (canceled) {
        cb->AbortMessage("make canceled", prjName.c_str(), Proj);
        result |= UserCanceled;
    } else {
        cb->CompileFinished();
    }
    if (!cwd.empty() && chdir(cwd.c_str()) != 0)
        result |= Errors;
    prj->Release();
    return result;
}

static Applet* applet;

extern "C" {

void PrjInitialize()
{
    if (!applet)
        applet = new Applet;
}

Applet* PrjGetApplet() { return applet; }

}
