// Interfaces of the native runtime stand-ins (ClaRTL90.dll, ClaASL90.dll) as the .NET parts call
// them: each method is a vtable slot, numbered in declaration order from 0 (a derived class goes
// on after its base). The parts call slot N with this as the first argument (Cdecl). Flags are
// returned as int (0 or 1) and strings as ANSI text owned by the object. Add methods at the end of
// a class only, so the slots the parts already use keep their numbers.
#pragma once

// Text value. IStringVal is filled in by whoever it is handed to.
class IStringVal {
public:
    virtual const char* GetValue() = 0;         // 0
    virtual void SetValue(const char* text) = 0; // 1
};

// A string value made for .NET (MakeStringVal); the receiver releases it.
class IStringValEx : public IStringVal {
public:
    virtual void Release() = 0;                 // 2
};

// The runtime's value holder.
class Ufo {
public:
    virtual int GetLong() = 0;                  // 0
    virtual void SetLong(int value) = 0;        // 1
    virtual void Release() = 0;                 // 2
    virtual const char* GetText() = 0;          // 3: the value as text
    virtual void SetText(const char* text) = 0; // 4
};

// A registered file driver. Codes: field types as ClarionCompilerFile.FieldType, key types,
// key attributes and file attributes as the enums KeyType, KeyAttribute, FileAttribute of ClarionASL.
class IFileDriver {
public:
    virtual const char* Name() = 0;             // 0
    virtual const char* Description() = 0;      // 1
    virtual const char* Extensions() = 0;       // 2
    virtual const char* ExtensionName() = 0;    // 3
    virtual const char* Id() = 0;               // 4
    virtual const char* DLLName() = 0;          // 5
    virtual const char* LibName() = 0;          // 6
    virtual const char* DSI() = 0;              // 7
    virtual int CanImport() = 0;                // 8
    virtual int HasDriverStringBuilder() = 0;   // 9
    virtual int SupportsBinaryMemos() = 0;      // 10
    virtual int MaxKeys() = 0;                  // 11
    virtual int MaxMemos() = 0;                 // 12
    virtual unsigned MaxRecordLength() = 0;     // 13
    virtual unsigned MaxDims() = 0;             // 14
    virtual int SupportsType(int fieldType) = 0;            // 15
    virtual int MaxSize(int fieldType) = 0;                 // 16
    virtual int SupportsKeyType(int keyType) = 0;           // 17
    virtual int SupportsFileAttribute(int attribute) = 0;   // 18
    virtual int SupportsKeyAttribute(int keyType, int attribute) = 0; // 19
    // Builds a driver string from the one given in text; 0 when there is no builder.
    virtual int ShowDriverStringDialog(IStringVal* text) = 0;         // 20
};

// A registered database (dictionary) engine.
class IDataDictionary {
public:
    virtual const char* Name() = 0;             // 0
};

// Callback objects that the .NET part lays out in native memory (c.Module1): vtable at +0,
// reference count - 1 at +8, GCHandle of the .NET listener at +36. The lists AddRef a callback
// when it is added and Release it when it is removed.
template <class Item>
class ListCallBack {
public:
    virtual unsigned AddRef() = 0;              // 0
    virtual unsigned Release() = 0;             // 1
    virtual unsigned RefCount() = 0;            // 2
    virtual void Added(Item* item) = 0;         // 3
    virtual void BeingRemoved(Item* item) = 0;  // 4
};

// The registered drivers or engines. Next gives the item after the one given (null at the end),
// so each caller keeps its own position.
template <class Item>
class ItemList {
public:
    virtual Item* First() = 0;                  // 0
    virtual Item* Next(Item* after) = 0;        // 1
    virtual void AddCallBack(ListCallBack<Item>* cb) = 0;     // 2
    virtual void RemoveCallBack(ListCallBack<Item>* cb) = 0;  // 3
};

typedef ItemList<IFileDriver> IFileDriverList;
typedef ItemList<IDataDictionary> IDDList;

// UI bindings: the dialog service and the bindings the runtime hands out. A binding has an event
// for each UIControlEvents code (0..15, 20..24); an event delivers to the one invoker registered.
class INetBinding;

// The .NET part's event receiver, laid out by c.Module1 without a C++ vtable (an 8-byte one at +0
// would cover the GCHandle that the .NET side keeps at +4): +8 holds its function table. Destroy
// (flags & 1 also frees the memory) and Dispose end the invoker; the .NET side does that itself,
// so the runtime only calls Invoke: event code with a payload of shape type (UIEventTypes), the
// arguments the shape does not use being ignored.
struct UIEventInvoker;
struct UIEventInvokerTable {
    void* (*Destroy)(UIEventInvoker* self, unsigned flags);
    void (*Dispose)(UIEventInvoker* self);
    void (*Invoke)(UIEventInvoker* self, int code, int type, int v1, int v2, const char* s1,
                   const char* s2, INetBinding* binding);
};
struct UIEventInvoker {
    int reserved;
    int handle;
    const UIEventInvokerTable* table;
};

class INetEvent {
public:
    virtual void Register(UIEventInvoker* invoker) = 0;  // 0: takes the place of the one before
    virtual void UnRegister() = 0;                       // 1
};

class INetBinding {
public:
    virtual int IsCompatible(const char* iid) = 0;       // 0: iid as text (UINetBinding's IID_*)
    virtual INetEvent* Event(int code) = 0;              // 1: null when it has no such event
    virtual void Release() = 0;                          // 2: drops one reference
};

// Objects through which the runtime reaches the IDE, laid out by ClarionASL in native memory
// (c.Module1) and handed over when it connects: CDotNet to ClaRTL90.dll (SetDotNet), the options
// and an IAppletError to ClaASL90.dll (SetIDE).

// The IDE's dialogs. Message: buttons the sum of the button codes (1 OK, 2 Yes, 4 No, 8 Abort,
// 16 Retry, 32 Ignore, 64 Cancel) of a set, defButton the code of the button first focused (0:
// the first), icon null or the code form 255, 1, index, 127; with no icon, the icon bits of mode,
// a Win32 message box type (0x10 hand, 0x20 question, 0x30 exclamation, 0x40 asterisk), give it.
// It returns the code of the button pressed. MessageWithButtons: buttons '|'-separated names;
// returns what the IDE's message form returns (the position of the button pressed, from 1).
// SelectFile: flags 1 save, 2 remember the folder, 4 no existence checks, 8 several files (the
// name then "folder|a|b"); name holds the start name and gets the chosen one, index the filter
// index; 1 when a name is chosen, 0 when cancelled.
class CDotNet {
public:
    virtual int SelectFile(const char* title, IStringVal* name, const char* filter, unsigned flags, int* index) = 0; // 0
    virtual unsigned Message(const char* text, const char* title, const char* icon, short buttons, unsigned defButton, unsigned mode) = 0; // 1
    virtual unsigned MessageWithButtons(const char* text, const char* title, const char* icon, const char* buttons, unsigned defButton, unsigned mode) = 0; // 2
    virtual int ProcessMessage(void* msg) = 0;  // 3
};

// A section of the IDE's options (COptionsSection): the reading side's vtable at +0, the writing
// side's at +8. A missing entry reads as 0; a setter makes a missing entry. Walking: First, then
// Next while Valid. The count starts at 1; the last Release frees the section.
class IOptionsReader {
public:
    virtual unsigned AddRef() = 0;              // 0
    virtual unsigned RefCount() = 0;            // 1
    virtual int IsString(const char* entry) = 0;            // 2
    virtual int GetLong(const char* entry) = 0;             // 3
    virtual unsigned GetULong(const char* entry) = 0;       // 4
    virtual void FirstEntry() = 0;              // 5
    virtual void NextEntry() = 0;               // 6
    virtual int EntryValid() = 0;               // 7
    virtual void FirstSection() = 0;            // 8
    virtual void NextSection() = 0;             // 9
    virtual int SectionValid() = 0;             // 10
    virtual int ContainsEntry(const char* entry) = 0;       // 11
    virtual void RemoveEntry(const char* entry) = 0;        // 12
    virtual void RemoveEntries() = 0;           // 13
    virtual int ContainsSection(const char* section) = 0;   // 14
    virtual void RemoveSection(const char* section) = 0;    // 15
    virtual void RemoveSections() = 0;          // 16
    virtual unsigned Release() = 0;             // 17
};

class IOptionsWriter {
public:
    virtual void SetString(const char* entry, const char* value, int encrypt) = 0;  // 0
    virtual void SetData(const char* entry, unsigned length, const void* data) = 0; // 1
    virtual void SetLong(const char* entry, int value) = 0;                         // 2
};

class COptionsSection : public IOptionsReader, public IOptionsWriter {};

// The IDE's options (IWinOptions): a new section object by name; a missing section is made when
// create is nonzero, else null.
class IOptions {
public:
    virtual COptionsSection* Section(const char* name, int create) = 0; // 0
};

// Where the runtime reports an applet's load error: CAppError hands it to the IDE (its answer),
// TrapError keeps the last one (1).
class IAppletError {
public:
    virtual int Report(const char* applet, const char* message) = 0;   // 0
};
