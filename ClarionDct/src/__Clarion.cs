// The dictionary engine's native types, which this part reaches only through pointers.
public struct Cla_FCBBLK { }
public struct Cla_KEYDESC { }
public struct Cla_MEMODESC { }
// A text pointer and, after it, its length; packed to 4 bytes, as are the key and memo descriptors.
public struct StrDesc { }

namespace __Clarion
{
    public struct IDictionaryEngine { }
}
