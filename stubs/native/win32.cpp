// Stand-in for the Win32 API (kernel32.dll) and C runtime (MSVCR80.dll) entries that the parts
// import, for Linux: each part's .dll.config maps both names to this library. Functions the C
// library has under the same name (calloc, ...) are found through it.
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static thread_local unsigned lastError;
static thread_local char lastErrorText[512];
static unsigned errorMode;

extern "C" {

void* LoadLibraryA(const char* name)
{
    void* h = dlopen(name, RTLD_NOW | RTLD_GLOBAL);
    if (h == nullptr) {
        const char* why = dlerror();
        strncpy(lastErrorText, why ? why : "cannot load library", sizeof lastErrorText - 1);
        lastError = 126;  // ERROR_MOD_NOT_FOUND
    }
    return h;
}

int FreeLibrary(void* h)
{
    return dlclose(h) == 0;
}

unsigned SetErrorMode(unsigned mode)
{
    unsigned old = errorMode;
    errorMode = mode;
    return old;
}

unsigned GetLastError()
{
    return lastError;
}

// The parts always ask for FORMAT_MESSAGE_ALLOCATE_BUFFER (0x100): *buffer becomes a new
// allocation that LocalFree releases. The text of the last load failure is the only message this
// stand-in knows.
unsigned FormatMessageA(unsigned, const void*, unsigned id, unsigned, char* buffer, unsigned, void*)
{
    const char* text = (id == lastError && lastErrorText[0]) ? lastErrorText : "unknown error";
    size_t length = strlen(text);
    char* copy = (char*)malloc(length + 1);
    memcpy(copy, text, length + 1);
    *(char**)buffer = copy;
    return (unsigned)length;
}

void* LocalFree(void* p)
{
    free(p);
    return nullptr;
}

// operator new and operator delete; each .dll.config maps their C runtime export names here.
void* operator_new(unsigned size) { return malloc(size ? size : 1); }
void operator_delete(void* p) { free(p); }

// Pointers are encoded with a fixed key.
static const uintptr_t pointerKey = 0x5a5a5a5a5a5a5a5aULL;
void* _encode_pointer(void* p) { return (void*)((uintptr_t)p ^ pointerKey); }
void* _decode_pointer(void* p) { return (void*)((uintptr_t)p ^ pointerKey); }

}
