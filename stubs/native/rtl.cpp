// Stand-in for the native runtime library that 001 loads as ClaRTL90.dll (Win32RTL): string
// values that keep a copy of their text, and the attach of .NET threads to the runtime.
#include "clarion.h"
#include <string>

namespace {

class StringVal final : public IStringValEx {
    std::string text;
public:
    explicit StringVal(const char* t) : text(t ? t : "") {}
    const char* GetValue() override { return text.c_str(); }
    void SetValue(const char* t) override { text = t ? t : ""; }
    void Release() override { delete this; }
};

thread_local int attached;

}

extern "C" {

IStringValEx* MakeStringVal(const char* text) { return new StringVal(text); }

// A nonzero argument attaches the calling thread, zero detaches it.
void AttachThreadToClarion(int attach) { attached = attach != 0; }

// For a native applet (and the example host): whether the calling thread is attached.
int ThreadAttached() { return attached; }

}
