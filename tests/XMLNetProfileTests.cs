/*
 * Tests check three things about XMLNetProfile. Saved values are read back by a new instance, and
 * slash paths nest as elements only when the third constructor argument is true. Missing files,
 * missing entries and entries that are not numbers fall back to defaults.
 */
using System.IO;
using Xunit;

public class XMLNetProfileTests
{
    [Fact]
    public void SavedValuesAreReadBackFromTheFile()
    {
        string file = Path.GetTempFileName();
        XMLNetProfile profile = new XMLNetProfile(file, "mach_plugin", true);
        profile.WriteString("dev_ip_address", "127.0.0.1");
        profile.WriteInt("eixos/x", 3);
        profile.WriteDouble("eixos/passo", 0.5);
        profile.WriteBool("debug_mode", true);
        // Backslashes and accented letters check that the saved file keeps non-ASCII text.
        profile.WriteString("pasta", "C:\\Usuários\\joão");
        Assert.True(profile.Save());

        XMLNetProfile loaded = new XMLNetProfile(file, "mach_plugin", true);
        Assert.True(loaded.Load());
        Assert.Equal("127.0.0.1", loaded.ReadString("dev_ip_address"));
        Assert.Equal(3, loaded.ReadInt("eixos/x"));
        Assert.Equal(0.5, loaded.ReadDouble("eixos/passo"));
        Assert.True(loaded.ReadBool("debug_mode"));
        Assert.Equal("C:\\Usuários\\joão", loaded.ReadString("pasta"));
    }

    [Fact]
    public void SimplePathsNestAndMissingEntriesGiveTheDefault()
    {
        // This file is never loaded or saved; only the in-memory document is checked.
        XMLNetProfile simple = new XMLNetProfile("unused.xml", "mach_plugin", true);
        simple.WriteString("a/b", "1");
        Assert.Equal("<profile><mach_plugin><a><b>1</b></a></mach_plugin></profile>", simple.profileDocument.OuterXml);

        XMLNetProfile complex = new XMLNetProfile("unused.xml", "mach_plugin", false);
        complex.profileDocument = simple.profileDocument;
        // Sharing the same document, the instance built with false does not treat a/b as a path
        // and finds nothing, while a gives the element whose inner text is the nested 1.
        Assert.Null(complex.FindEntry("a/b"));
        Assert.Equal("1", complex.FindEntry("a").InnerText);

        Assert.Equal("nenhum", simple.ReadString("a/c", "nenhum"));
        Assert.Equal(7, simple.ReadInt("c", 7));
        Assert.False(simple.ReadBool("c"));
    }

    [Fact]
    public void AMissingFileIsNotLoadedAndAnEntryThatIsNoNumberGivesTheDefault()
    {
        XMLNetProfile profile = new XMLNetProfile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), "mach_plugin", true);
        bool loaded = true;
        // The missing file raises a message box captioned XMLNetProfile, which Drive closes; no
        // other form opens, so the null answer is never called.
        Assert.Equal(new[] { "XMLNetProfile" }, Ui.Drive(() => loaded = profile.Load(), null));
        Assert.False(loaded);

        profile.WriteString("eixos/x", "tres");
        Assert.Equal(7, profile.ReadInt("eixos/x", 7));
        Assert.Equal(0.5, profile.ReadDouble("eixos/x", 0.5));
    }
}
