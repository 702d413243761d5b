// Stand-in for the native dictionary engine that ClarionDct loads as ClaDCT90.dll (DictionaryEngine):
// dictionaries in plain text files of its own format (README), files with fields, groups, memos
// and keys, each with an id (a GUID) and the serial of its last change; per user the serial of the
// last synchronise; a file's control block laid out as ClarionDct's ClaFileFileInput, ClaKeyDesc and
// ClaMemoDesc read it; the entry points the dictionary editor would call to add a file or change a
// field.
#include "clarion.h"
#include <errno.h>
#include <limits.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <fstream>
#include <list>
#include <map>
#include <random>
#include <sstream>
#include <string>
#include <vector>

struct _GUID { unsigned a; unsigned short b, c; unsigned char d[8]; };

// The file control block and the descriptors at the offsets ClarionDct reads (ClaFileFileInput).
#pragma pack(push, 4)
struct StrDesc { const char* text; int length; };
struct Cla_KEYDESC { StrDesc name, label; };          // name empty (length 0): the label is used
struct Cla_MEMODESC { StrDesc name, label; unsigned char options[2]; };  // options[1] 0x04: blob
#pragma pack(pop)
struct Cla_FCBBLK {
    void* driver[2];
    const char* name;
    unsigned nameLength;
    Cla_KEYDESC** keys;                                // +32
    Cla_MEMODESC** memos;                              // +40
    const unsigned char* fields;
    unsigned recordSize;                               // +56
    unsigned char keyCount, memoCount;
};
static_assert(offsetof(Cla_FCBBLK, name) == 16 && offsetof(Cla_FCBBLK, nameLength) == 16 + sizeof(void*)
    && offsetof(Cla_FCBBLK, fields) == 48 && offsetof(Cla_FCBBLK, keyCount) == 60
    && offsetof(Cla_MEMODESC, options) + 1 == 25, "the layout ClarionDct reads");

typedef void (*WarningCall)(void* self, const _GUID* item, const char* changed, const char* reason);
typedef void (*ChangedCall)(void* self, const _GUID* field, const _GUID* file);

// The engine as ClarionDct calls it: slots in declaration order, this first.
class IDictionaryEngine {
public:
    // Opens the dictionary file, or creates it with the version; null and *message on failure.
    // The dictionary's value is its full path. The engine's warnings go to warning(self, ...).
    virtual IStringVal* Open(const char* file, const char* password, const char* version,
        WarningCall warning, void* self, const char** message) = 0;                          // 0
    virtual void Close(IStringVal* dictionary) = 0;                                          // 1
    // Reports each item changed since the user's last synchronise, then records this one.
    virtual void Synchronise(IStringVal* dictionary, const char* user, ChangedCall changed, void* self) = 0; // 2
    // The block of a file of a dictionary file; null with *errCode 2 when either is not found.
    virtual Cla_FCBBLK* FileBlock(const char* dictionary, const char* file, int* errCode) = 0;  // 3
    virtual void FreeFileBlock(Cla_FCBBLK* block) = 0;                                       // 4
};

namespace {

struct Node {
    std::string kind, label;
    std::map<std::string, std::string> at;
    std::vector<Node> items;
    std::string Get(const char* key) const { auto i = at.find(key); return i == at.end() ? "" : i->second; }
    int Int(const char* key) const { return atoi(Get(key).c_str()); }
    bool Holds() const { return kind == "file" || kind == "group"; }
    bool InRecord() const { return kind == "field" || kind == "group"; }
};

// Reads the items of parent up to its "end"; the "dictionary" line gives parent's own values.
void Read(std::istream& in, Node& parent)
{
    std::string line, word;
    while (std::getline(in, line)) {
        std::istringstream words(line);
        Node n;
        if (!(words >> n.kind) || n.kind[0] == '#')
            continue;
        if (n.kind == "end")
            return;
        while (words >> word) {
            size_t eq = word.find('=');
            if (eq == std::string::npos)
                n.label = word;
            else
                n.at[word.substr(0, eq)] = word.substr(eq + 1);
        }
        if (n.kind == "dictionary")
            parent.at = n.at;
        else {
            if (n.Holds())
                Read(in, n);
            parent.items.push_back(n);
        }
    }
}

void Write(std::ostream& out, const Node& n)
{
    out << n.kind << (n.label.empty() ? "" : " ") << n.label;
    for (auto& a : n.at)
        out << ' ' << a.first << '=' << a.second;
    out << '\n';
    for (const Node& i : n.items)
        Write(out, i);
    if (n.Holds())
        out << "end\n";
}

Node* Find(std::vector<Node>& items, const char* kind, const std::string& label)
{
    for (Node& n : items) {
        if ((!kind || n.kind == kind) && strcasecmp(n.label.c_str(), label.c_str()) == 0)
            return &n;
        Node* inner = n.kind == "group" ? Find(n.items, kind, label) : nullptr;
        if (inner)
            return inner;
    }
    return nullptr;
}

std::string error;
const char* Fail(const std::string& text) { error = text; return error.c_str(); }

std::string Full(const char* path)
{
    char full[PATH_MAX];
    return realpath(path, full) ? full : path;
}

_GUID ToGuid(const std::string& text)
{
    _GUID g = {};
    sscanf(text.c_str(), "%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx", &g.a, &g.b, &g.c,
        &g.d[0], &g.d[1], &g.d[2], &g.d[3], &g.d[4], &g.d[5], &g.d[6], &g.d[7]);
    return g;
}

// Gives n and every item of it an id and the serial.
void Stamp(Node& n, const std::string& serial)
{
    static std::random_device random;
    char id[40];
    snprintf(id, sizeof id, "%08x-%04x-%04x-%04x-%04x%08x", random(), random() & 0xffff,
        random() & 0xffff, random() & 0xffff, random() & 0xffff, random());
    n.at["id"] = id;
    n.at["serial"] = serial;
    for (Node& i : n.items)
        Stamp(i, serial);
}

class Dictionary final : public IStringVal {
public:
    std::string path;
    Node root{"dictionary"};
    WarningCall warning;
    void* self;
    const char* GetValue() override { return path.c_str(); }
    void SetValue(const char* text) override { path = text; }
    bool Save()
    {
        std::ofstream out(path);
        Write(out, root);
        out.close();
        return !out.fail();
    }
    std::string Next() { return root.at["serial"] = std::to_string(root.Int("serial") + 1); }
};

std::vector<Dictionary*> opened;

Dictionary* Opened(const char* path)
{
    for (Dictionary* d : opened)
        if (d->path == Full(path))
            return d;
    return nullptr;
}

// The type codes of FieldTypes (ClarionDct) and the sizes of the types of fixed size.
const char* const types[] = {nullptr, "BYTE", "SHORT", "USHORT", "DATE", "TIME", "LONG", "ULONG",
    "SREAL", "REAL", "DECIMAL", "PDECIMAL", nullptr, "BFLOAT4", "BFLOAT8", nullptr, nullptr, nullptr,
    "STRING", "CSTRING", "PSTRING", nullptr, "GROUP"};
const unsigned fixedSizes[] = {0, 1, 2, 2, 4, 4, 4, 4, 4, 8, 0, 0, 0, 4, 8};
const int GROUP = 22;

int Type(const Node& f)
{
    std::string type = f.kind == "group" ? "GROUP" : f.Get("type");
    for (int t = 0; t <= GROUP; t++)
        if (types[t] && strcasecmp(types[t], type.c_str()) == 0)
            return t;
    return -1;
}

unsigned FieldSize(const Node& f);

unsigned GroupSize(const Node& g)
{
    unsigned size = 0;
    for (const Node& f : g.items)
        if (f.InRecord() && f.Get("over").empty())
            size += FieldSize(f);
    return size;
}

unsigned Size(const Node& f)
{
    int t = Type(f);
    if (t == GROUP)
        return GroupSize(f);
    if (t == 10 || t == 11)
        return f.Int("size") / 2 + 1;       // digits to bytes
    return t < 15 ? fixedSizes[t] : f.Int("size");
}

unsigned FieldSize(const Node& f) { return Size(f) * (f.Int("dim") > 1 ? f.Int("dim") : 1); }

int Count(const Node& g)
{
    int count = 0;
    for (const Node& f : g.items)
        if (f.InRecord())
            count += 1 + Count(f);
    return count;
}

// An item over another starts that far back: the sizes of the items from the one it is over up
// to it.
int Offset(const Node& g, const Node& f)
{
    int offset = 0;
    for (const Node* p = &f; p-- != &g.items[0];) {
        if (p->InRecord() && p->Get("over").empty())
            offset += FieldSize(*p);
        if (strcasecmp(p->label.c_str(), f.Get("over").c_str()) == 0)
            break;
    }
    return -offset;
}

struct Block : Cla_FCBBLK {
    std::vector<unsigned char> stream;
    std::list<std::string> texts;
    std::list<Cla_KEYDESC> keyList;
    std::list<Cla_MEMODESC> memoList;
    std::vector<Cla_KEYDESC*> keyPointers;
    std::vector<Cla_MEMODESC*> memoPointers;

    StrDesc Text(const std::string& text) { texts.push_back(text); return {texts.back().c_str(), (int)text.size()}; }
    void Put(const void* p, size_t n) { stream.insert(stream.end(), (const unsigned char*)p, (const unsigned char*)p + n); }
    void Byte(unsigned char b) { Put(&b, 1); }
    void Int(int i) { Put(&i, 4); }
    void Str(const std::string& s) { Byte((unsigned char)s.size()); Put(s.data(), s.size()); }

    // The group's fields as ClaFileFileInput reads them: the field count and size, then for each
    // field its type and properties (bytes), size, decimal places (a byte), label and name, then
    // picture, offset and dimensions as the properties say, and a group's own count, size and
    // fields; a string is a length byte and that many characters. A name defaults to prefix:label.
    void Fields(const Node& g, const std::string& prefix)
    {
        Int(Count(g));
        Int(GroupSize(g));
        for (const Node& f : g.items) {
            if (!f.InRecord())
                continue;
            std::string name = f.Get("name"), picture = f.Get("picture"), over = f.Get("over");
            int dim = f.Int("dim");
            Byte((unsigned char)Type(f));
            Byte(1 | (name.empty() ? 0 : 2) | (picture.empty() ? 0 : 4) | (over.empty() ? 0 : 8) | (dim ? 16 : 0));
            Int(Size(f));
            Byte((unsigned char)f.Int("places"));
            Str(f.label);
            Str(!name.empty() ? name : prefix.empty() ? f.label : prefix + ":" + f.label);
            if (!picture.empty())
                Str(picture);
            if (!over.empty())
                Int(Offset(g, f));
            if (dim) {
                Byte(1);
                Int(dim);
            }
            if (f.kind == "group")
                Fields(f, prefix);
        }
    }
};

class Engine final : public IDictionaryEngine {
public:
    IStringVal* Open(const char* file, const char* password, const char* version, WarningCall warning,
        void* self, const char** message) override
    {
        Dictionary* d = new Dictionary;
        d->path = Full(file);
        d->warning = warning;
        d->self = self;
        std::ifstream in(d->path);
        bool exists = (bool)in;
        Read(in, d->root);
        *message = nullptr;
        if (exists && !d->root.at.count("version"))
            *message = Fail(d->path + " is not a dictionary");
        else if (exists && d->root.Get("password") != password)
            *message = Fail("wrong password for " + d->path);
        else if (!exists) {
            d->root.at = {{"version", version}, {"serial", "0"}};
            if (*password)
                d->root.at["password"] = password;
            if (!d->Save())
                *message = Fail("cannot create " + d->path + ": " + strerror(errno));
            d->path = Full(file);
        }
        if (*message) {
            delete d;
            return nullptr;
        }
        opened.push_back(d);
        return d;
    }

    void Close(IStringVal* dictionary) override
    {
        for (size_t i = 0; i < opened.size(); i++)
            if (opened[i] == dictionary) {
                delete opened[i];
                opened.erase(opened.begin() + i);
            }
    }

    void Synchronise(IStringVal* dictionary, const char* user, ChangedCall changed, void* self) override
    {
        Dictionary* d = (Dictionary*)dictionary;
        if (!Find(d->root.items, "user", user))
            d->root.items.push_back(Node{"user", user});
        int last = Find(d->root.items, "user", user)->Int("serial");
        for (const Node& file : d->root.items)
            if (file.kind == "file")
                Report(file, file, last, changed, self);
        Find(d->root.items, "user", user)->at["serial"] = d->root.Get("serial");
        d->Save();
    }

    static void Report(const Node& file, const Node& n, int last, ChangedCall changed, void* self)
    {
        for (const Node& i : n.items) {
            if (i.Int("serial") > last) {
                _GUID item = ToGuid(i.Get("id")), of = ToGuid(file.Get("id"));
                changed(self, &item, &of);
            }
            Report(file, i, last, changed, self);
        }
    }

    Cla_FCBBLK* FileBlock(const char* dictionary, const char* file, int* errCode) override
    {
        // Without a file named the editor lets the user pick one; with no one to ask here, the
        // pick is cancelled (37).
        *errCode = *file ? 0 : 37;
        Node root;
        std::ifstream in(dictionary);
        Read(in, root);
        const Node* f = Find(root.items, "file", file);
        if (*errCode == 0 && !f)
            *errCode = 2;
        if (*errCode)
            return nullptr;
        Block* b = new Block();
        StrDesc name = b->Text(f->Get("name"));
        b->name = name.text;
        b->nameLength = name.length;
        b->Fields(*f, f->Get("prefix"));
        b->fields = b->stream.data();
        b->recordSize = GroupSize(*f);
        for (const Node& i : f->items) {
            if (i.kind == "key") {
                b->keyList.push_back({b->Text(i.Get("name")), b->Text(i.label)});
                b->keyPointers.push_back(&b->keyList.back());
            } else if (i.kind == "memo" || i.kind == "blob") {
                b->memoList.push_back({b->Text(i.Get("name")), b->Text(i.label), {0, (unsigned char)(i.kind == "blob" ? 4 : 0)}});
                b->memoPointers.push_back(&b->memoList.back());
            }
        }
        b->keys = b->keyPointers.data();
        b->memos = b->memoPointers.data();
        b->keyCount = (unsigned char)b->keyPointers.size();
        b->memoCount = (unsigned char)b->memoPointers.size();
        return b;
    }

    void FreeFileBlock(Cla_FCBBLK* block) override { delete static_cast<Block*>(block); }
};

}

extern "C" {

// The factory ClarionDct asks for the engine.
IDictionaryEngine* CreateDictionaryEngine()
{
    static Engine engine;
    return &engine;
}

// For the dictionary editor (and the example host), on a dictionary that is open: adds the files
// described, every item new and changed, and saves; the error, or null.
const char* DctAddFile(const char* dictionary, const char* text)
{
    Dictionary* d = Opened(dictionary);
    if (!d)
        return Fail(std::string(dictionary) + " is not open");
    Node added;
    std::istringstream in(text);
    Read(in, added);
    std::string serial = d->Next();
    for (Node& f : added.items) {
        Stamp(f, serial);
        d->root.items.push_back(f);
    }
    return d->Save() ? nullptr : Fail("cannot write " + d->path);
}

// Sets the key=value attributes of a field, group, memo or key of a file, which becomes changed,
// and saves; a change of the record layout is warned of. The error, or null.
const char* DctChangeField(const char* dictionary, const char* file, const char* field, const char* attributes)
{
    Dictionary* d = Opened(dictionary);
    Node* f = d ? Find(d->root.items, "file", file) : nullptr;
    Node* n = f ? Find(f->items, nullptr, field) : nullptr;
    if (!n)
        return Fail(std::string("no ") + field + " in " + file + " of an open " + dictionary);
    std::istringstream words(attributes);
    std::string word;
    while (words >> word) {
        std::string key = word.substr(0, word.find('=')), value = word.substr(key.size() + (key.size() < word.size()));
        if (n->InRecord() && strstr(" type size places dim over ", (" " + key + " ").c_str()) && n->Get(key.c_str()) != value && d->warning) {
            _GUID id = ToGuid(n->Get("id"));
            std::string changed = std::string(file) + "." + n->label + " " + key + " " + n->Get(key.c_str()) + " -> " + value;
            d->warning(d->self, &id, changed.c_str(), "the record layout changes: data files must be converted");
        }
        n->at[key] = value;
    }
    n->at["serial"] = d->Next();
    return d->Save() ? nullptr : Fail("cannot write " + d->path);
}

}
