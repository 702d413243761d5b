// Stand-in for the template generator's native side that ClarionGEN imports as AppGen.dll:
// its symbol table (named symbols, each holding one value or values by index, every value a
// runtime value holder Ufo that the table takes over), the symbols read by position, and its
// service dialog. NewSymbolTable, SymbolTableText and NewServiceDlg are the generator's own
// entries, which the example host and the tests call where the generator would.
#include "clarion.h"
#include <map>
#include <string>
#include <vector>

struct Symbol {
    std::string name;
    Ufo* single = nullptr;
    std::map<unsigned, Ufo*> indexed;
};

struct InternalSymbol {
    std::vector<Symbol> symbols;
};

struct ServiceDlg {
};

static int openDialogs;

extern "C" {

InternalSymbol* NewSymbolTable() { return new InternalSymbol; }

// Index 0 sets the symbol's single value, index N its value N; the symbol is made at its first
// value. Returns 0, and releases the value, when there is no table or no name, or the symbol
// already holds the other kind of value.
int SymbolAdd(InternalSymbol* table, const char* name, Ufo* value, unsigned index)
{
    Symbol* symbol = nullptr;
    if (table && name && *name) {
        for (Symbol& s : table->symbols)
            if (s.name == name)
                symbol = &s;
        if (!symbol) {
            table->symbols.emplace_back();
            symbol = &table->symbols.back();
            symbol->name = name;
        }
    }
    if (!symbol || (index ? symbol->single != nullptr : !symbol->indexed.empty())) {
        value->Release();
        return 0;
    }
    Ufo*& slot = index ? symbol->indexed[index] : symbol->single;
    if (slot)
        slot->Release();
    slot = value;
    return 1;
}

// The name of the symbol at the position the value holder gives (from 0); null past the end.
const char* SymbolName(InternalSymbol* table, Ufo* position)
{
    int i = position->GetLong();
    return table && i >= 0 && i < (int)table->symbols.size() ? table->symbols[i].name.c_str() : nullptr;
}

// What the table holds, a line a value: "NAME = text" or "NAME[N] = text".
const char* SymbolTableText(InternalSymbol* table)
{
    static std::string text;
    text.clear();
    for (Symbol& s : table->symbols) {
        if (s.single)
            text += s.name + " = " + s.single->GetText() + "\n";
        for (auto& v : s.indexed)
            text += s.name + "[" + std::to_string(v.first) + "] = " + v.second->GetText() + "\n";
    }
    return text.c_str();
}

ServiceDlg* NewServiceDlg() { openDialogs++; return new ServiceDlg; }
void ServiceDlgRelease(ServiceDlg* dialog) { openDialogs--; delete dialog; }
int OpenServiceDlgs() { return openDialogs; }

}
