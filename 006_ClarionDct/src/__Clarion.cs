// The dictionary engine's native types, which this part reaches only through pointers.
public struct Cla_FCBBLK { }
public struct Cla_KEYDESC { }
public struct Cla_MEMODESC { }
public struct StrDesc { }

namespace __Clarion
{
    public struct IDictionaryEngine { }
}
