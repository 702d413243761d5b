// The native project engine's types, which this part reaches only through pointers.
namespace __Clarion
{
    public enum CompType
    {
        Comp,
        Asml,
        Link,
        Gen,
        Proj
    }

    public struct IPragmaEx { }
    public struct ISet { }
    public struct IProjectFile { }
    public struct IProjectFiles { }
    public struct IProject { }
    public struct IApplet { }
}
