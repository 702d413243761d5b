// Stand-in for the native runtime library that ClarionASL loads as ClaRTL90.dll (Win32RTL): string
// values that keep a copy of their text, the attach of .NET threads to the runtime, and the
// message boxes and file dialogs of native applets, shown by the IDE (CDotNet).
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

// The IDE's dialogs, handed over by ClarionASL when it connects, and the entries a native applet calls to
// show a message or to ask for a file (clarion.h, CDotNet); 0 (null) before the hand-over.
namespace {
CDotNet* dotNet;
thread_local std::string chosen;
}

extern "C" {

void SetDotNet(CDotNet* d) { dotNet = d; }

unsigned ShowMessage(const char* text, const char* title, const char* icon, short buttons, unsigned defButton, unsigned mode)
{
    return dotNet ? dotNet->Message(text, title, icon, buttons, defButton, mode) : 0;
}

unsigned ShowMessageWithButtons(const char* text, const char* title, const char* icon, const char* buttons, unsigned defButton, unsigned mode)
{
    return dotNet ? dotNet->MessageWithButtons(text, title, icon, buttons, defButton, mode) : 0;
}

// Hands a window message of the applet's message loop to the IDE, in the layout
// CDotNet::ProcessMessage reads (hwnd, message, wParam, lParam, 32 bits each); 1 when the IDE
// handled it.
int ProcessWindowMessage(int hwnd, unsigned message, int wParam, int lParam)
{
    int msg[4] = { hwnd, (int)message, wParam, lParam };
    return dotNet ? dotNet->ProcessMessage(msg) : 0;
}

// The chosen name, or null when cancelled; *index in and out.
const char* SelectFile(const char* title, const char* name, const char* filter, unsigned flags, int* index)
{
    StringVal value(name);
    if (!dotNet || !dotNet->SelectFile(title, &value, filter, flags, index))
        return nullptr;
    chosen = value.GetValue();
    return chosen.c_str();
}

}
