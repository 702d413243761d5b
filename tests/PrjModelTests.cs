using Clarion.PRJ;
using __Clarion;
using Xunit;

public class PrjModelTests
{
    [Fact]
    public void ProjectDescriptionIsBuiltFromValues()
    {
        Pragma define = new Pragma(PragmaType.Define, "maxlen", "256");
        SetCommandList sets = new SetCommandList();
        sets.Add(new SetCommand("Release", "on"));

        Assert.Equal("Define(maxlen=>256)", define.ToString());
        Assert.Equal(new Pragma(PragmaType.Define, "maxlen", "256"), define);
        Assert.True(sets.Contains("RELEASE"));
        Assert.Equal("on", sets[0].Value);
    }

    [Fact]
    public void PragmaEqualsNeedsNameValueAndType()
    {
        Pragma pragma = new Pragma(PragmaType.Define, "a", "1");
        Assert.NotEqual(new Pragma(PragmaType.Define, "A", "1"), pragma);
        Assert.NotEqual(new Pragma(PragmaType.Define, "a", "2"), pragma);
        Assert.NotEqual(new Pragma(PragmaType.Check, "a", "1"), pragma);
        Assert.False(pragma.Equals("Define(a=>1)"));
    }

    [Fact]
    public void PragmaToStringShowsChangedValues()
    {
        Pragma pragma = new Pragma(PragmaType.Define, "a", null);
        pragma.Type = PragmaType.Link_option;
        pragma.Value = "x";
        Assert.Equal("Link_option(a=>x)", pragma.ToString());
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
        Assert.Equal(CompilerType.Linker, ProjectHelper.Convert(CompType.Link));
        Assert.Equal(CompilerType.Project, ProjectHelper.Convert(CompType.Proj));
        Assert.Equal(CompilerType.Compiler, ProjectHelper.Convert((CompType)42));
    }
}
