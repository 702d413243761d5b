// Stand-in for the native ASL library that ClarionASL loads as ClaASL90.dll (Win32ASL): the registry of
// file drivers and database engines, read at the first query from the plain text file named by
// the environment variable ASL_REGISTRY (format: example/drivers.txt); the entry points a native
// applet calls to add or remove one, which the registered callbacks hear of; value holders (Ufo);
// the dialog service and other UI bindings, with their events.
#include "clarion.h"
#include <algorithm>
#include <fstream>
#include <map>
#include <set>
#include <sstream>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <vector>

namespace {

struct Code { const char* name; int code; };
// The codes of ClarionCompilerFile.FieldType and of ClarionASL's KeyType, KeyAttribute and FileAttribute.
const Code fieldTypes[] = {{"BYTE", 1}, {"SHORT", 2}, {"USHORT", 3}, {"DATE", 4}, {"TIME", 5},
    {"LONG", 6}, {"ULONG", 7}, {"SREAL", 8}, {"REAL", 9}, {"DECIMAL", 10}, {"PDECIMAL", 11},
    {"BFLOAT4", 13}, {"BFLOAT8", 14}, {"STRING", 18}, {"CSTRING", 19}, {"PSTRING", 20},
    {"GROUP", 22}, {nullptr, 0}};
const Code keyTypes[] = {{"Key", 0}, {"Index", 1}, {"DynamicIndex", 2}, {"Order", 3}, {nullptr, 0}};
const Code keyAttributes[] = {{"Descending", 0}, {"MixedOrder", 1}, {"Unique", 2}, {"Case", 3},
    {"Nulls", 4}, {"Primary", 5}, {"AutoNumber", 6}, {nullptr, 0}};
const Code fileAttributes[] = {{"Create", 0}, {"Owner", 1}, {"Encrypt", 2}, {"Reclaim", 3},
    {"OEM", 4}, {"SQL", 5}, {"Locale", 6}, {nullptr, 0}};

int Lookup(const Code* table, const std::string& name)
{
    for (; table->name; table++)
        if (strcasecmp(table->name, name.c_str()) == 0)
            return table->code;
    fprintf(stderr, "registry: unknown name %s\n", name.c_str());
    return -1;
}

// Adds the codes of the names that follow in words.
void Codes(std::istream& words, const Code* table, std::set<int>& codes)
{
    std::string word;
    int code;
    while (words >> word)
        if ((code = Lookup(table, word)) >= 0)
            codes.insert(code);
}

const char* const textKeys[] = {"name", "description", "extensions", "extensionName", "id", "dll",
    "lib", "dsi"};
const char* const numberKeys[] = {"import", "binaryMemos", "maxKeys", "maxMemos", "recordLength",
    "dims"};

class Driver final : public IFileDriver {
public:
    std::string text[8];                // in the order of textKeys
    unsigned number[6] = {};            // in the order of numberKeys
    std::string builder;                // options the driver string builder adds; empty: none
    std::map<int, int> types;           // field type -> maximum size
    std::map<int, std::set<int>> keys;  // key type -> key attributes
    std::set<int> attributes;           // file attributes

    const char* Name() override { return text[0].c_str(); }
    const char* Description() override { return text[1].c_str(); }
    const char* Extensions() override { return text[2].c_str(); }
    const char* ExtensionName() override { return text[3].c_str(); }
    const char* Id() override { return text[4].c_str(); }
    const char* DLLName() override { return text[5].c_str(); }
    const char* LibName() override { return text[6].c_str(); }
    const char* DSI() override { return text[7].c_str(); }
    int CanImport() override { return number[0] != 0; }
    int HasDriverStringBuilder() override { return !builder.empty(); }
    int SupportsBinaryMemos() override { return number[1] != 0; }
    int MaxKeys() override { return number[2]; }
    int MaxMemos() override { return number[3]; }
    unsigned MaxRecordLength() override { return number[4]; }
    unsigned MaxDims() override { return number[5]; }
    int SupportsType(int t) override { return types.count(t) != 0; }
    int MaxSize(int t) override { return types.count(t) ? types[t] : 0; }
    int SupportsKeyType(int k) override { return keys.count(k) != 0; }
    int SupportsFileAttribute(int a) override { return attributes.count(a) != 0; }
    int SupportsKeyAttribute(int k, int a) override { return keys.count(k) && keys[k].count(a); }

    // The builder adds each of its options (/NAME=value) whose name the driver string lacks.
    int ShowDriverStringDialog(IStringVal* s) override
    {
        if (builder.empty())
            return 0;
        std::string result = s->GetValue(), option;
        std::istringstream options(builder);
        while (options >> option)
            if (result.find(option.substr(0, option.find('='))) == std::string::npos)
                result += (result.empty() ? "" : " ") + option;
        s->SetValue(result.c_str());
        return 1;
    }

    void Set(const std::string& key, const std::string& value)
    {
        for (int i = 0; i < 8; i++)
            if (key == textKeys[i])
                text[i] = value;
        for (int i = 0; i < 6; i++)
            if (key == numberKeys[i])
                number[i] = strtoul(value.c_str(), nullptr, 10);
        if (key == "builder")
            builder = value;
        std::istringstream words(value);
        std::string word;
        int type;
        if (key == "types")
            while (words >> word) {
                size_t colon = word.find(':');
                int code = Lookup(fieldTypes, word.substr(0, colon));
                if (code >= 0)
                    types[code] = colon == std::string::npos ? 0 : atoi(word.c_str() + colon + 1);
            }
        if (key == "attributes")
            Codes(words, fileAttributes, attributes);
        if (key == "key" && words >> word && (type = Lookup(keyTypes, word)) >= 0)
            Codes(words, keyAttributes, keys[type]);
    }
};

class Engine final : public IDataDictionary {
public:
    std::string name;
    const char* Name() override { return name.c_str(); }
};

// Removed items stay allocated: .NET wrappers made for the callbacks may still point at them.
template <class Item, class Concrete>
class Registry final : public ItemList<Item> {
    typedef ListCallBack<Item> CallBack;
    std::vector<Concrete*> items;
    std::vector<CallBack*> callbacks;
public:
    Item* First() override { return items.empty() ? nullptr : items.front(); }
    Item* Next(Item* after) override
    {
        auto i = std::find(items.begin(), items.end(), after);
        return i == items.end() || ++i == items.end() ? nullptr : *i;
    }
    void AddCallBack(CallBack* cb) override
    {
        cb->AddRef();
        callbacks.push_back(cb);
    }
    void RemoveCallBack(CallBack* cb) override
    {
        auto i = std::find(callbacks.begin(), callbacks.end(), cb);
        if (i != callbacks.end()) {
            callbacks.erase(i);
            cb->Release();
        }
    }
    void Add(Concrete* item)
    {
        items.push_back(item);
        for (CallBack* cb : std::vector<CallBack*>(callbacks))
            cb->Added(item);
    }
    int Remove(const char* name)
    {
        for (Concrete* item : items)
            if (strcmp(item->Name(), name) == 0) {
                for (CallBack* cb : std::vector<CallBack*>(callbacks))
                    cb->BeingRemoved(item);
                items.erase(std::find(items.begin(), items.end(), item));
                return 1;
            }
        return 0;
    }
};

Registry<IFileDriver, Driver> drivers;
Registry<IDataDictionary, Engine> engines;

std::string Trim(const std::string& s)
{
    size_t first = s.find_first_not_of(" \t\r"), last = s.find_last_not_of(" \t\r");
    return first == std::string::npos ? "" : s.substr(first, last - first + 1);
}

// Sections "[driver NAME]" with key=value lines, and "[engine NAME]"; '#' starts a comment line.
// Each item is added when the whole text is read. Returns the number of items added.
int Read(std::istream& in)
{
    std::vector<Driver*> newDrivers;
    std::vector<Engine*> newEngines;
    Driver* driver = nullptr;
    std::string line;
    while (std::getline(in, line)) {
        line = Trim(line);
        if (line.empty() || line[0] == '#')
            continue;
        if (line[0] == '[') {
            std::string head = Trim(line.substr(1, line.find(']') - 1));
            size_t space = head.find(' ');
            std::string kind = head.substr(0, space), name = space == std::string::npos ? "" : Trim(head.substr(space));
            driver = nullptr;
            if (kind == "driver") {
                newDrivers.push_back(driver = new Driver);
                driver->text[0] = name;
            } else if (kind == "engine") {
                newEngines.push_back(new Engine);
                newEngines.back()->name = name;
            }
        } else if (driver && line.find('=') != std::string::npos)
            driver->Set(Trim(line.substr(0, line.find('='))), Trim(line.substr(line.find('=') + 1)));
    }
    for (Driver* d : newDrivers)
        drivers.Add(d);
    for (Engine* e : newEngines)
        engines.Add(e);
    return (int)(newDrivers.size() + newEngines.size());
}

void Load()
{
    static bool loaded;
    if (loaded)
        return;
    loaded = true;
    const char* path = getenv("ASL_REGISTRY");
    if (path == nullptr)
        return;
    std::ifstream file(path);
    if (!file)
        fprintf(stderr, "registry: cannot read %s\n", path);
    Read(file);
}

// Holds a long or a text; each reads as the other (a text as its leading number).
class LongUfo final : public Ufo {
    int value;
    std::string text;
public:
    explicit LongUfo(int v) : value(v), text(std::to_string(v)) {}
    int GetLong() override { return value; }
    void SetLong(int v) override { value = v; text = std::to_string(v); }
    void Release() override { delete this; }
    const char* GetText() override { return text.c_str(); }
    void SetText(const char* t) override { text = t; value = atoi(t); }
};


class NetEvent final : public INetEvent {
public:
    UIEventInvoker* invoker = nullptr;
    void Register(UIEventInvoker* i) override { invoker = i; }
    void UnRegister() override { invoker = nullptr; }
};

// Knows the interface ids it was made with; one the runtime made goes at its last Release.
class Binding final : public INetBinding {
    std::set<std::string> iids;
    bool made;
    NetEvent events[25];
public:
    int references = 0;
    Binding(const char* ids, bool m) : made(m)
    {
        std::istringstream in(ids);
        std::string id;
        while (in >> id)
            iids.insert(id);
    }
    int IsCompatible(const char* iid) override { return iids.count(iid) != 0; }
    INetEvent* Event(int code) override
    {
        return code < 0 || code > 24 || (code >= 16 && code <= 19) ? nullptr : &events[code];
    }
    void Release() override
    {
        if (--references == 0 && made)
            delete this;
    }
};

// A dialog service is a binding too (IID_NetDialogService, IID_NetBinding).
Binding service("5e61212c-a4c8-2542-a4e3-6301a8bf28eb c2b61077-bc0b-42db-8970-bd7f29bb6ee9", false);

}

extern "C" {

IFileDriverList* QueryRegisteredFileDrivers() { Load(); return &drivers; }
IDDList* QueryRegisteredDDs() { Load(); return &engines; }
Ufo* LongToUfo(int value) { return new LongUfo(value); }

// For a native applet (and the example host): adds the drivers and engines the text describes,
// in the registry file's format, and tells the callbacks; returns how many were added.
int AddToRegistry(const char* text)
{
    Load();
    std::istringstream in(text);
    return Read(in);
}

// Tell the callbacks, then remove the driver or engine of exactly this name; 0 when none.
int RemoveFileDriver(const char* name) { Load(); return drivers.Remove(name); }
int RemoveDatabaseEngine(const char* name) { Load(); return engines.Remove(name); }

}

extern "C" {

// The dialog service, with a reference for the caller.
INetBinding* GetCWDialogService()
{
    service.references++;
    return &service;
}

// For a native applet (and the example host): a binding with the interface ids in iids (separated
// by spaces), with a reference for the caller.
INetBinding* MakeBinding(const char* iids)
{
    Binding* b = new Binding(iids, true);
    b->references++;
    return b;
}

// For a native applet: fires event code of source with a payload of shape type (UIEventTypes); a
// binding payload hands the caller's reference on to the receiver. Returns 1 when an invoker got
// it, 0 when none is registered, -1 when source has no such event.
int FireUIEvent(INetBinding* source, int code, int type, int v1, int v2, const char* s1,
                const char* s2, INetBinding* binding)
{
    NetEvent* ev = (NetEvent*)source->Event(code);
    if (ev == nullptr)
        return -1;
    if (ev->invoker == nullptr)
        return 0;
    ev->invoker->table->Invoke(ev->invoker, code, type, v1, v2, s1, s2, binding);
    return 1;
}

}

// The IDE's options and where applet errors go, handed over by ClarionASL (SetIDE), and the entries a
// native applet calls to report a load error or to read, write and walk options (clarion.h).
namespace {
IAppletError* appletErrors;
IOptions* ideOptions;
}

extern "C" {

void SetIDE(IAppletError* errors, IOptions* options)
{
    appletErrors = errors;
    ideOptions = options;
}

// What the error's receiver answers; 0 when there is none.
int ReportAppletError(const char* applet, const char* message)
{
    return appletErrors ? appletErrors->Report(applet, message) : 0;
}

// Whether the section holds the entry; *value and *isString as its getters read them (0 for a
// missing entry). 0 when there is no such section.
int ReadOption(const char* section, const char* entry, int* value, int* isString)
{
    COptionsSection* s = ideOptions ? ideOptions->Section(section, 0) : nullptr;
    if (!s)
        return 0;
    *value = s->GetLong(entry);
    *isString = s->IsString(entry);
    int found = s->ContainsEntry(entry);
    s->Release();
    return found;
}

// Writes the entry (making the section and entry when missing): a whole number through SetLong,
// other text through SetString; a null value removes the entry. 0 when there are no options.
int WriteOption(const char* section, const char* entry, const char* value)
{
    COptionsSection* s = ideOptions ? ideOptions->Section(section, 1) : nullptr;
    if (!s)
        return 0;
    IOptionsWriter* w = s;
    char* end = nullptr;
    long number = value ? strtol(value, &end, 10) : 0;
    if (!value)
        s->RemoveEntry(entry);
    else if (*value && !*end)
        w->SetLong(entry, (int)number);
    else
        w->SetString(entry, value, 0);
    s->Release();
    return 1;
}

// Counts the entries and the sections in a section by walking them; 0 when there is no section.
int CountOptions(const char* section, int* entries, int* sections)
{
    COptionsSection* s = ideOptions ? ideOptions->Section(section, 0) : nullptr;
    if (!s)
        return 0;
    *entries = *sections = 0;
    for (s->FirstEntry(); s->EntryValid(); s->NextEntry())
        ++*entries;
    for (s->FirstSection(); s->SectionValid(); s->NextSection())
        ++*sections;
    s->Release();
    return 1;
}

}
