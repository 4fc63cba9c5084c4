/*
 * Checks IniHandler against temporary files. Typed reads of keys written under [Main] fall back to
 * the given default when a key is missing or its text does not convert. A save keeps the other
 * lines, rewrites a changed key as "name = value" and appends a new key after the existing ones. A
 * missing file throws instead of loading empty.
 */
using System;
using System.IO;
using Xunit;

public class IniHandlerTests
{
    [Fact]
    public void TypedReadsFallBackToTheDefault()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "[Main]\nName = Alta\nCount = 7\nScale = 1.5\nOn = true\nBad = seven\n");
        var ini = new IniHandler(path);
        Assert.Equal("Alta", ini.GetValue("Name", "none"));
        Assert.Equal(7, ini.GetValue("Count", 0));
        Assert.Equal(1.5f, ini.GetValue("Scale", 0f));
        Assert.True(ini.GetValue("On", false));
        // "seven" cannot become an int, so the default 3 comes back.
        Assert.Equal(3, ini.GetValue("Bad", 3));
        Assert.Equal(4, ini.GetValue("Missing", 4));
        File.Delete(path);
    }

    [Fact]
    public void SaveKeepsCommentsAndHeadersAndAppendsNewKeys()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "; comment\n[Main]\nCount=7\n");
        var ini = new IniHandler(path);
        ini.SetValue("Count", "8");
        ini.SetValue("Added", "yes");
        ini.Save();
        // "Count=7" is rewritten with spaces around the equals sign, and the comment and header
        // stay where they were.
        Assert.Equal(new[] { "; comment", "[Main]", "Count = 8", "Added = yes" }, File.ReadAllLines(path));
        File.Delete(path);
    }

    [Fact]
    public void MissingFileThrows()
    {
        Assert.Throws<FileNotFoundException>(() => new IniHandler(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
    }
}
