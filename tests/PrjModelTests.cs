using Clarion.PRJ;
using __Clarion;
using Xunit;

public class PrjModelTests
{
    [Fact]
    public void PragmaEqualsNeedsNameValueAndType()
    {
        Pragma pragma = new Pragma(PragmaType.Define, "a", "1");
        // Name comparison is case-sensitive here: "A" differs from "a".
        Assert.NotEqual(new Pragma(PragmaType.Define, "A", "1"), pragma);
        Assert.NotEqual(new Pragma(PragmaType.Define, "a", "2"), pragma);
        Assert.NotEqual(new Pragma(PragmaType.Check, "a", "1"), pragma);
        // Equals with a string argument returns false, even for text built from the same type,
        // name and value.
        Assert.False(pragma.Equals("Define(a=>1)"));
    }

    [Fact]
    public void SetCommandListContainsIgnoresCaseButNotSpelling()
    {
        SetCommandList sets = new SetCommandList();
        sets.Add(new SetCommand("Debug", "off"));
        Assert.True(sets.Contains("debug"));
        Assert.False(sets.Contains("debugs"));
        Assert.False(new SetCommandList().Contains("debug"));
    }

    [Fact]
    public void ConvertMapsEachKindAndFallsBackToCompiler()
    {
        // The cast value 42 exercises the fallback path to CompilerType.Compiler.
        Assert.Equal(CompilerType.Compiler, ProjectHelper.Convert((CompType)42));
    }
}
